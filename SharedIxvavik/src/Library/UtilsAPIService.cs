/*
 * Static helpers that map between Config and Configuracion. They also build a token Config from an
 * Empresa and compare nullable dates against each other or against the current time.
 */
using SharedIxvavik.Interfaces;
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;

namespace SharedIxvavik.Library
{
    public class UtilsAPIService
    {
        public static List<Configuracion> ConvertConfiguracion(List<Config> cfgs)
        {
            List<Configuracion> items = new List<Configuracion>();
            // Any Id below 1, such as 0 or -5, becomes null. empresa_id is copied into
            // empresa_api_id.
            if (cfgs != null) cfgs.ForEach(cfg => items.Add(new Configuracion { Id = (cfg.Id < 1 ? null : cfg.Id), empresa_api_id = cfg.empresa_id, sucursal_api_id = cfg.sucursal_api_id, nombre = cfg.nombre, valor = cfg.valor }));
            return items;
        }

        public static List<Config> ConvertConfiguracion(List<Configuracion> cfgs)
        {
            List<Config> items = new List<Config>();
            // A null Id becomes 0. So an Id of 0 turns into null in the other overload and comes
            // back here as 0.
            if (cfgs != null) cfgs.ForEach(cfg => items.Add(new Config { Id = cfg.Id??0, empresa_id = cfg.empresa_api_id, sucursal_api_id = cfg.sucursal_api_id, nombre = cfg.nombre, valor = cfg.valor }));
            return items;
        }

        public static Config ConvertEmpresaToConfigToken(Empresa empresa)
        {
            // Packs the Empresa's token into a Config named "TOKEN", with fecha_Expira as its
            // date. A null token becomes an empty string, and a null Id becomes 0.
            return new Config
            {
                Id = empresa.Id??0,
                empresa_id = empresa.empresa_api_id,
                sucursal_api_id = empresa.sucursal_api_id,
                nombre = "TOKEN",
                valor = empresa.token ?? "",
                fecha = empresa.fecha_Expira
            };
        }

        public static bool ValidFechaExpiracionToken(DateTime? fecha)
        {
            // Returns false only when fecha is set and later than now. For example, now plus one
            // hour gives false, while null or an hour ago gives true.
            return !(fecha != null && DateTime.Compare(fecha.Value, DateTime.Now)>0);
        }

        public static bool CompareDateTime(DateTime? x, DateTime? y)
        {
            // A null x gives false and a null y gives true. Otherwise the result is true when x is
            // earlier than or equal to y, so equal values give true.
            if (x == null) return false;
            if (y == null) return true;
            return DateTime.Compare(x.Value, y.Value) <= 0;
        }

        public static bool CompareDateTime(DateTime? a)
        {
            if (a == null) return false;
            // Only calendar dates are compared: both values are formatted as yyyy-MM-dd and parsed
            // back, which drops the time. Any time today or later gives true, and yesterday gives
            // false.
            DateTime fecha = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));
            DateTime fechaAComparar = DateTime.Parse(a.Value.ToString("yyyy-MM-dd"));
            return DateTime.Compare(fecha, fechaAComparar) <= 0;
        }
    }
}
