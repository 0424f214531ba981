/*
 * Customer record plus a smaller view shape of it. Cliente holds its addresses in
 * Clientes_Direcciones, and each Direccion_Cliente points back through Cliente_Id and its Cliente
 * property. ClienteVM carries no Id, only company and branch ids with Clave_Cliente, No_Cliente,
 * Nombre and Alias.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace SharedIxvavik.Models
{
    public class Cliente
    {
        public int Id { get; set; }
        public int Empresa_Id { get; set; }
        public int Sucursal_Id { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string Rfc { get; set; } = string.Empty;
        public string Correo { get; set; } = string.Empty;
        public string Estatus { get; set; } = "A";
        public string No_Cliente { get; set; } = string.Empty;
        public string Uso_Cfdi { get; set; } = string.Empty;
        public string Telefono1 { get; set; } = string.Empty;
        public string Telefono2 { get; set; } = string.Empty;
        public string Regimen_Fiscal_Receptor { get; set; } = string.Empty;
        /// <summary>
        /// Read from the local clock as the object is built; the address list below has no
        /// initializer and starts null.
        /// </summary>
        public DateTime Fecha_Registro { get; set; } = DateTime.Now;
        public virtual List<Direccion_Cliente> Clientes_Direcciones { get; set; }
    }

    public class ClienteVM
    {
        public int Empresa_Id { get; set; }
        public int Sucursal_Id { get; set; }
        public string Clave_Cliente { get; set; } = string.Empty;
        public string No_Cliente { get; set; } = string.Empty;
        public string Nombre { get; set; } = string.Empty;
        public string Alias { get; set; } = string.Empty;
    }
}
