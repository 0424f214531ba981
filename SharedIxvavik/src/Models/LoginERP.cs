/*
 * Adds an ERP name, company and branch ids, and an optional branchId to the login credentials.
 */
using System.ComponentModel.DataAnnotations;

namespace SharedIxvavik.Models
{
    public class LoginERP:Login
    {
        public string erp { get; set; }
        public int empresaId { get; set; }
        public int sucursalId { get; set; }
        public int? branchId { get; set; }
    }
}
