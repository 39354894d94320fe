// Stand-in for the application server: one connection's session of IKNmIzeusWCF, whose
// operations run on the server's SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmIzeusBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// The Listener lets no operation but ProgramLogin through until LoggedIn is set.
    /// </summary>
    public class Session : IKNmIzeusWCF
    {
        static readonly object[] NoValues = new object[0];

        public Session(SqliteConnection database)
        {
            Database = database;
        }

        public SqliteConnection Database { get; }
        public bool LoggedIn { get; private set; }
        public object Empresa { get; private set; }

        /// <summary>
        /// The values go in as @p1, @p2, … in order, a null one as NULL.
        /// </summary>
        SqliteCommand Command(string sql, IEnumerable<object> values)
        {
            var command = new SqliteCommand(sql, Database);
            int i = 0;
            foreach (var value in values)
                command.Parameters.AddWithValue("@p" + ++i, value ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// At most count rows (all when it is -1), each an object[] with null for NULL.
        /// </summary>
        List<object> Rows(string sql, IEnumerable<object> values, int count = -1)
        {
            var rows = new List<object>();
            using var reader = Command(sql, values).ExecuteReader();
            while ((count == -1 || rows.Count < count) && reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
            return rows;
        }

        object Scalar(string sql, IEnumerable<object> values)
        {
            var value = Command(sql, values).ExecuteScalar();
            return value is DBNull ? null : value;
        }

        IEnumerable<object> TableNames() =>
            Rows("select name from sqlite_master where type = 'table'", NoValues).Select(row => ((object[])row)[0]);

        /// <summary>
        /// The provider's table name, quoted; an unknown provider is an error.
        /// </summary>
        string Table(string provider)
        {
            if (!TableNames().Contains(provider))
                throw new Exception("Provider no existe: " + provider);
            return "\"" + provider + "\"";
        }

        object[] Columns(string provider)
        {
            using var reader = Command("select * from " + Table(provider) + " limit 0", NoValues).ExecuteReader();
            return Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var rows = Rows("select usuario, tipo from usuarios where usuario = @p1 and clave = @p2", pDataIN);
            if (rows.Count == 0)
            {
                pDataOUT = null;
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            LoggedIn = true;
            pDataOUT = (object[])rows[0];
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            if (Scalar("select codigo from empresas where codigo = @p1", pDataIN) == null)
                throw new Exception("Empresa no existe");
            Empresa = pDataIN[0];
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Rows((string)pDataIN[0], pDataIN.Skip(1)).ToArray();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = NoValues;
                pStError = ex.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN.Select(command => "".Equals(command) ? "" : Scalar((string)command, NoValues)).ToArray();
            return 0;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            using var transaction = Database.BeginTransaction();
            foreach (string command in pDataIN)
                new SqliteCommand(command, Database, transaction).ExecuteNonQuery();
            transaction.Commit();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg) =>
            Command("insert into salidas (programa, fecha) values (@p1, @p2)", new object[] { pStCodProg, DateTime.Now }).ExecuteNonQuery();

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) =>
            pDataOUT = pArrPrograma.Select(codigo => Scalar("select path from programas where codigo = @p1", new[] { codigo }) ?? "").ToArray();

        /// <summary>
        /// The names in one string, separated by commas: the contract names no known type for
        /// this operation, so it carries no array.
        /// </summary>
        public object AS_GetProviderNames() => string.Join(",", TableNames());

        public object AS_GetParams(string ProviderName, ref object OwnerData) => Columns(ProviderName);

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = Rows(CommandText == "" ? "select * from " + Table(ProviderName) : CommandText, Params ?? NoValues, Count);
            RecsOut = rows.Count;
            return rows.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) =>
            Command(CommandText, Params as object[] ?? new[] { Params }).ExecuteNonQuery();

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var failed = new List<object>();
            string table = Table(ProviderName);
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Command("insert into " + table + " values (" + string.Join(", ", row.Select((value, i) => "@p" + (i + 1))) + ")", row).ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    failed.Add(row);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string key = "\"" + Columns(ProviderName)[0] + "\"";
            return Rows("select * from " + Table(ProviderName) + " where " + key + " = @p1", new[] { Row is object[] row ? row[0] : Row }, 1).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data) => Data;
    }
}
