using SharedIxvavik.Models;
using System;

namespace Tests
{
    /// <summary>
    /// Los valores de conexion de las pruebas, tomados del entorno (ver README) y apuntados a 127.0.0.1.
    /// </summary>
    public static class Ajustes
    {
        public static string Valor(string nombre, string defecto) => Environment.GetEnvironmentVariable(nombre) ?? defecto;

        public static DBConfig DB => new DBConfig
        {
            CADENACONEXION = Valor("FB_CADENACONEXION", "User={0};Password={1};Database={2}{3};DataSource={4};Port={5};Charset=UTF8"),
            USUARIO = Valor("FB_USUARIO", "SYSDBA"),
            CLAVE = Valor("FB_CLAVE", ""),
            RUTABD = Valor("FB_RUTABD", "/var/lib/firebird/3.0/data/"),
            DATABASENAME = Valor("FB_DATABASENAME", "ixvavik.fdb"),
            HOST = Valor("FB_HOST", "127.0.0.1"),
            PUERTO = int.Parse(Valor("FB_PUERTO", "3050"))
        };

        private static readonly Lazy<string> _sicarX = new Lazy<string>(() => Iniciar(SicarXStandIn.Program.Crear, Valor("SICARX_URL", "http://127.0.0.1:5081")));

        /// <summary>La URL del sustituto de SicarX, arrancado una vez dentro del proceso de pruebas.</summary>
        public static string SicarX => _sicarX.Value;

        private static readonly Lazy<string> _ixvavik = new Lazy<string>(() => Iniciar(IxvavikStandIn.Program.Crear, Valor("IXVAVIK_URL", "http://127.0.0.1:5082")));

        /// <summary>La URL del sustituto de la plataforma Ixvavik, arrancado una vez dentro del proceso de pruebas.</summary>
        public static string Ixvavik => _ixvavik.Value;

        private static string Iniciar(Func<string[], Microsoft.AspNetCore.Builder.WebApplication> crear, string url)
        {
            crear(new[] { "--urls", url }).StartAsync().GetAwaiter().GetResult();
            return url;
        }

        private static readonly Random _random = new Random();
        /// <summary>Un id de empresa nuevo por prueba, para que las corridas no se pisen.</summary>
        public static int NuevoId() { lock (_random) return _random.Next(100000, int.MaxValue); }
    }
}
