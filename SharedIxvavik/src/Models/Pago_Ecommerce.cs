/*
 * One payment of a sale, linked through venta_id. Amount, marketplace fee and shipping cost are
 * decimals. Payment and approval dates are plain strings, so no date format is checked here.
 */
namespace SharedIxvavik.Models
{
    public class Pago_Ecommerce
    {
        public string no_pago { get; set; }
        public int venta_id { get; set; }
        public string estatus { get; set; }
        public decimal monto { get; set; }
        public string tipo_pago { get; set; }
        public string fecha_pago { get; set; }
        public string fecha_aprovacion { get; set; }
        public string descripcion { get; set; }
        public string referencia_transferencia { get; set; }
        public string tipo_operacion { get; set; }
        public string metodo_pago { get; set; }
        public string detalle_estatus { get; set; }
        public decimal tarifa_ecommerce { get; set; }
        public decimal costo_envio { get; set; }
        public string Moneda { get; set; }
    }
}
