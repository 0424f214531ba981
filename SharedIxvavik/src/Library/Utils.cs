/*
 * Static helpers. They read and set a value in a Config list by name, ignoring case and
 * surrounding spaces. They convert four ERP catalog lists into CatalogoModel lists, and they hash
 * a string with SHA-512 into lowercase hex.
 */
using SharedIxvavik.Interfaces;
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SharedIxvavik.Library
{
    public class Utils
    {
        public static string GetValorTextByCfg(List<Config> configs, string Nombre)
        {
            // Both sides are trimmed and upper-cased before comparing, so " token" matches an
            // entry named "TOKEN". Only the first match is used. A null list, or an entry whose
            // nombre is null, throws.
            Config cfgResponse = configs.Where(x => x.nombre.Trim().ToUpper() == Nombre.Trim().ToUpper()).FirstOrDefault();
            // Returns an empty string both when no entry matches and when the matching entry's
            // valor is null.
            return cfgResponse?.valor ?? "";
        }

        public static void SetValorTextByCfg(List<Config> configs, string nombre, string valor)
        {
            Config cfgResponse = configs.Where(x => x.nombre.Trim().ToUpper() == nombre.Trim().ToUpper()).FirstOrDefault();
            // When no entry matches, a new Config is appended with its name stored trimmed and
            // upper-cased, so "token " becomes "TOKEN". An existing entry keeps its stored name,
            // and only the first duplicate has its valor overwritten.
            if (cfgResponse == null) configs.Add(cfgResponse = new Config { nombre = nombre.Trim().ToUpper() });

            cfgResponse.valor = valor;
        }

        public static List<CatalogoModel> Convert(List<Lista_Precio> items)
        {
            List<CatalogoModel> catalogos = new List<CatalogoModel>();
            // A null input returns an empty list, not null. Items keep their order and map Clave
            // and Nombre straight across. The next two overloads work the same way.
            if (items != null) items.ForEach(item => catalogos.Add(new CatalogoModel(item.Clave, item.Nombre)));
            return catalogos;
        }

        public static List<CatalogoModel> Convert(List<CajaCobro> items)
        {
            List<CatalogoModel> catalogos = new List<CatalogoModel>();
            if (items != null) items.ForEach(item => catalogos.Add(new CatalogoModel(item.Clave, item.Nombre)));
            return catalogos;
        }

        public static List<CatalogoModel> Convert(List<FormaPago> items)
        {
            List<CatalogoModel> catalogos = new List<CatalogoModel>();
            if (items != null) items.ForEach(item => catalogos.Add(new CatalogoModel(item.Clave, item.Nombre)));
            return catalogos;
        }

        public static List<CatalogoModel> Convert(List<ClienteVM> items)
        {
            List<CatalogoModel> catalogos = new List<CatalogoModel>();
            // Customers use Clave_Cliente as the catalog key.
            if (items != null) items.ForEach(item => catalogos.Add(new CatalogoModel(item.Clave_Cliente, item.Nombre)));
            return catalogos;
        }

        public static string CalcularSHA512(string input)
        {
            using (System.Security.Cryptography.SHA512 sha512 = System.Security.Cryptography.SHA512.Create())
            {
                // The string is hashed as UTF-8 bytes. The 64-byte digest is written as two
                // lowercase hex digits per byte, so the result is always 128 characters long. A
                // null input throws.
                byte[] bytes = Encoding.UTF8.GetBytes(input);
                byte[] hash = sha512.ComputeHash(bytes);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
