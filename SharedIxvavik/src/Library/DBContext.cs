/*
 * Gives one shared DBContext, which builds Firebird connections from a DBConfig and runs simple
 * checks and commands on them. GetConnection returns an unopened connection that the caller owns.
 * TestConexion and Execute build on it, so each call to them works on a new connection.
 */
using Dapper;
using FirebirdSql.Data.FirebirdClient;
using SharedIxvavik.Models;
using System;
using System.Data;

namespace SharedIxvavik.Library
{
    public class DBContext
    {
        /// <summary>
        /// Created on first access. The lock keeps concurrent first calls from building two
        /// instances.
        /// </summary>
        private static DBContext _instance = null;
        private static object _protect = new object();

        private DBContext()
        {
        }
        public static DBContext GetInstance()
        {
            lock (_protect)
            {
                if (_instance == null) _instance = new DBContext();
            }
            return _instance;
        }

        public IDbConnection GetConnection(DBConfig configCn)
        {
            // Fills the placeholders in CADENACONEXION in this order: {0} user, {1} password, {2}
            // database path, {3} database name, {4} host, {5} port.
            var cadenaConexion = string.Format(configCn.CADENACONEXION, configCn.USUARIO, configCn.CLAVE, configCn.RUTABD, configCn.DATABASENAME, configCn.HOST, configCn.PUERTO);
            return new FbConnection(cadenaConexion);
        }
        public bool TestConexion(IDbConnection cn)
        {
            if (cn == null)
                throw new Exception("La conexion proporcionada se encuentra vacia");
            // An already-open connection returns true right away, before the try, so the finally
            // does not close it.
            if (cn.State == System.Data.ConnectionState.Open)
                return true;
            try
            {
                cn.Open();
                return cn.State == System.Data.ConnectionState.Open;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Only a connection that this method opened itself is closed again, so the caller
                // gets it back in the state it passed in.
                if (cn.State == System.Data.ConnectionState.Open)
                    cn.Close();
            }

        }

        public bool TestConexion(DBConfig configCn)
        {
            return TestConexion(GetConnection(configCn));
        }

        public static int Execute(string query, DBConfig credIxvavik)
        {
            var cn = GetInstance().GetConnection(credIxvavik);
            // Dapper opens the closed connection for the command and closes it afterwards. The
            // result is the affected-row count.
            return cn.Execute(query);
        }
    }
}
