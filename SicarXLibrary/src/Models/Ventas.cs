/*
 * Shapes of the ERP's sale: a Sale with its SaleProduct lines and a single SalePayment, as
 * ConvertVentaToSale fills them. SaleRes is the sale as created, and SaleConsult comes under
 * generatedV2. A SaleCancel is built from a consulted sale's id and branch.
 */
using System.Collections.Generic;

namespace SicarX.Models
{
    public class SaleProduct
    {
        public string productUuid { get; set; }
        public decimal quantity { get; set; }
        public decimal unitPrice { get; set; }
        /// <summary>
        /// Filled from the Venta line's Descuento_Total.
        /// </summary>
        public decimal discount { get; set; }
        /// <summary>
        /// Null when none of the ERP's units matched the line's Clave_Unidad.
        /// </summary>
        public string unitUuid { get; set; }
        public List<string> taxes { get; set; }
    }

    public class SalePayment
    {
        /// <summary>
        /// 0 when the chosen option's text does not parse as an int.
        /// </summary>
        public int paymentOptionId { get; set; }
        public decimal amount { get; set; }
    }

    /// <summary>
    /// The body of a new sale.
    /// </summary>
    public class Sale
    {
        public long branchId { get; set; }
        public string userUuid { get; set; }
        public string clientUuid { get; set; }
        public string cashRegisterUuid { get; set; }
        public string priceListUuid { get; set; }
        public decimal total { get; set; }
        public List<SaleProduct> products { get; set; }
        public List<SalePayment> payments { get; set; }
    }

    /// <summary>
    /// The sale as created: its id is the objectId that generatedV2 and the cancel take.
    /// </summary>
    public class SaleRes
    {
        public long id { get; set; }
        /// <summary>
        /// Joined with folio into Erp_Folio, so serie "A" and folio 15 give "A15".
        /// </summary>
        public string serie { get; set; }
        public long folio { get; set; }
    }

    public class SaleConsult
    {
        public long id { get; set; }
        public long branchId { get; set; }
        public long folio { get; set; }
        public string status { get; set; }
    }

    public class SaleConsultRes
    {
        public SaleConsult generatedV2 { get; set; }
    }

    public class SaleCancel
    {
        public long id { get; set; }
        public long branchId { get; set; }

        /// <summary>
        /// Copies only id and branchId; a null sale throws NullReferenceException.
        /// </summary>
        public SaleCancel(SaleConsult sale)
        {
            id = sale.id;
            branchId = sale.branchId;
        }
    }
}
