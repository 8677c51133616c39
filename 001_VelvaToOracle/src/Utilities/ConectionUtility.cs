using Syncfusion.Windows.Forms;
using VelvaTo.Oracle.Databases;
using VelvaTo.Oracle.Models;
using System;
using System.Data.Common;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace VelvaTo.Oracle.Utilities
{
    /// <summary>
    /// Utilitários para construção e validação de parâmetros de conexão Oracle.
    /// </summary>
    internal static class ConectionUtility
    {
        /// <summary>
        /// Start letter plus up to 127 more characters allows names of 1 to 128 characters; this
        /// same check also guards the text spliced into the ALTER SESSION SQL.
        /// </summary>
        private static readonly Regex _schemaRegex = new Regex(@"^[A-Za-z][A-Za-z0-9_$#]{0,127}$", RegexOptions.Compiled);

        /// <summary>
        /// Verifica se os parâmetros de conexão estão completos e válidos.
        /// Retorna a mensagem de erro ou <c>null</c> se válido.
        /// </summary>
        public static string IsValidConectionParameters(ConfigParameters config)
        {
            if (config == null)
            {
                return "Configurações inválidas.";
            }

            // Permite montar DataSource com Host/Port/Service (DataSource pode estar vazio)
            if (string.IsNullOrWhiteSpace(config.DataSource))
            {
                // Host, service name and port are only required when DataSource is blank, since
                // BuildConnectionString uses them only in that case.
                if (string.IsNullOrWhiteSpace(config.Host))
                {
                    return "Host/TNS obrigatório.";
                }

                if (string.IsNullOrWhiteSpace(config.OracleServiceName))
                {
                    return "Service Name obrigatório.";
                }

                if (config.Port <= 0 || config.Port > 65535)
                {
                    return "Porta inválida.";
                }
            }

            // Checks run in a fixed order and return the first failure, so only one message is
            // reported at a time.
            if (string.IsNullOrWhiteSpace(config.Username))
            {
                return "Usuário obrigatório.";
            }

            if (string.IsNullOrWhiteSpace(config.Password))
            {
                return "Senha obrigatória.";
            }

            // Schema é opcional, mas se informado deve ser um identificador válido
            if (!string.IsNullOrWhiteSpace(config.Schema))
            {
                // The schema is trimmed before matching, consistent with
                // BuildAlterSessionSchemaSql, so surrounding spaces are accepted.
                if (!IsValidSchemaName(config.Schema.Trim()))
                {
                    return "Nome de schema inválido.";
                }
            }

            return null;
        }

        /// <summary>
        /// Valida um nome de schema esperando um identificador simples
        /// (letras, dígitos, '_', '$', '#'), começando com letra.
        /// Especiais Oracle compostos quotados (com espaços) não são suportados aqui.
        /// </summary>
        public static bool IsValidSchemaName(string schema)
        {
            if (schema == null) return false;
            return _schemaRegex.IsMatch(schema);
        }

        /// <summary>
        /// Constrói uma connection string Oracle a partir de <see cref="ConfigParameters"/>.
        /// Quando <c>DataSource</c> está vazio, monta a forma
        /// <c>(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=h)(PORT=p))(CONNECT_DATA=(SERVICE_NAME=s)))</c>.
        /// </summary>
        public static string BuildConnectionString(ConfigParameters config)
        {
            // Example: Host "db1", Port 1521, service "ORCL" gives
            // (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=db1)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=ORCL))).
            // Host, service and username are trimmed here, so this assumes
            // IsValidConectionParameters passed first or they are not null.
            string dataSource = string.IsNullOrWhiteSpace(config.DataSource)
                ? $"(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={config.Host.Trim()})(PORT={config.Port}))(CONNECT_DATA=(SERVICE_NAME={config.OracleServiceName.Trim()})))"
                : config.DataSource.Trim();

            var builder = new OracleConnectionStringBuilder
            {
                DataSource = dataSource,
                UserID = config.Username.Trim(),
                Password = config.Password,
                ConnectionTimeout = 15,
            };

            // Schema NÃO é embutido no connection string; é trocado por sessão em OpenConnection.
            return builder.ConnectionString;
        }

        /// <summary>
        /// Abre uma conexão Oracle e executa um único comando que, se schema informado,
        /// troca o <c>CURRENT_SCHEMA</c> da sessão.
        /// </summary>
        public static OracleConnection OpenConnection(string connectionString, string schema)
        {
            OracleConnection conn = null;

            try
            {
                conn = new OracleConnection(connectionString);
                conn.Open();

                using (OracleCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = BuildAlterSessionSchemaSql(schema);
                    // The block runs even without a schema, so every connection returned has
                    // completed one round-trip after Open.
                    int ignored = cmd.ExecuteNonQuery();
                }

                return conn;
            }
            catch
            {
                // On any failure, including the schema switch, the connection is disposed so the
                // caller never receives a half-initialized connection.
                conn?.Dispose();
                throw; // Re-lança para o chamador reagir
            }
        }

        /// <summary>
        /// Gera o bloco PL/SQL que muda o schema corrente da sessão Oracle.
        /// Quando schema vazio/nulo ou inválido, o bloco é um NO-OP — isso preserva o
        /// contrato "sempre há um comando" e evita ambiguidade no caminho de execução.
        /// </summary>
        private static string BuildAlterSessionSchemaSql(string schema)
        {
            // An invalid name silently yields no switch instead of an error; only names matching
            // the regex are quoted, and they are upper-cased so "app" becomes "APP".
            string quoted = string.IsNullOrWhiteSpace(schema) || !IsValidSchemaName(schema.Trim())
                ? string.Empty
                : "EXECUTE IMMEDIATE 'ALTER SESSION SET CURRENT_SCHEMA = \"" + schema.Trim().ToUpperInvariant() + "\"'; ";

            // Example with schema "app": BEGIN EXECUTE IMMEDIATE 'ALTER SESSION SET CURRENT_SCHEMA
            // = "APP"'; NULL; END;
            return "BEGIN " + quoted + "NULL; END;";
        }

        /// <summary>
        /// Converte um valor .NET para o tipo equivalente do banco de dados.
        /// Booleanos são convertidos para 1/0 (compatibilidade com Oracle NUMBER(1,0)).
        /// </summary>
        public static object ConvertToDbValue(object value)
        {
            if (value == null)
            {
                // Null maps to DBNull.Value, because ADO.NET parameters require DBNull rather than
                // null to send SQL NULL.
                return System.DBNull.Value;
            }

            // Reescreve trues/falses como 1/0 (Oracle não tem tipo BOOLEAN no SQL).
            if (value is bool)
            {
                bool b = (bool)value;
                // The result is a boxed int, 1 or 0; other value types pass through unchanged.
                return b ? 1 : 0;
            }

            return value;
        }
    }
}
