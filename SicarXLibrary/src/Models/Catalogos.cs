/*
 * Plain data shapes for the ERP's catalogs: price lists, warehouses, cash registers, payment
 * options, agents, units and taxes. Most come both alone and inside a wrapper with one property.
 * Conversor turns the single items into the shared models, adding the company and branch from the
 * configs, and uses Unit and Tax when it builds a sale's lines.
 */
using System.Collections.Generic;

namespace SicarX.Models
{
    public class PriceList
    {
        public string uuid { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Becomes Es_Principal of the Lista_Precio built by Conversor.
        /// </summary>
        public bool predetermined { get; set; }
    }

    public class PredeterminedPriceList
    {
        public PriceList predeterminedPriceList { get; set; }
    }

    public class PriceLists
    {
        public List<PriceList> priceLists { get; set; }
    }

    public class Warehouse
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class WarehousesList
    {
        public List<Warehouse> warehouses { get; set; }
    }

    public class CashRegister
    {
        public string uuid { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Conversor maps 1 to Estatus "A" and any other value to "I".
        /// </summary>
        public int status { get; set; }
    }

    public class CashRegistersList
    {
        public List<CashRegister> cashRegisters { get; set; }
    }

    public class PaymentOption
    {
        /// <summary>
        /// Conversor writes this number as the FormaPago's Clave in text form, and
        /// ConvertVentaToSale parses it back to an int for the payment.
        /// </summary>
        public int paymentOptionId { get; set; }
        public string claveSat { get; set; }
    }

    public class PaymentOptionsList
    {
        public List<PaymentOption> paymentOptions { get; set; }
    }

    public class Agent
    {
        public string uuid { get; set; }
        /// <summary>
        /// Written as No_Cliente in text form, while uuid becomes Clave_Cliente.
        /// </summary>
        public int key { get; set; }
        public string name { get; set; }
        public string alias { get; set; }
    }

    public class AgentId
    {
        public Agent agentId { get; set; }
    }

    public class AgentsWithCredit
    {
        public bool hasNext { get; set; }
        public List<Agent> elements { get; set; }
    }

    public class AgentsWithCreditRes
    {
        public AgentsWithCredit agentsWithCredit { get; set; }
    }

    public class Unit
    {
        public string uuid { get; set; }
        /// <summary>
        /// A sale line's Clave_Unidad is compared with both claveSat and uuid, and the uuid of the
        /// first match is sent.
        /// </summary>
        public string claveSat { get; set; }
    }

    public class Tax
    {
        /// <summary>
        /// The uuid of every tax in taxList goes on every sale line.
        /// </summary>
        public string uuid { get; set; }
    }

    /// <summary>
    /// The units and taxes a sale line is built with.
    /// </summary>
    public class DatosExtraVenta
    {
        /// <summary>
        /// When either list is null, each line's unitUuid or taxes is sent as null.
        /// </summary>
        public List<Unit> unitList { get; set; }
        public List<Tax> taxList { get; set; }
    }
}
