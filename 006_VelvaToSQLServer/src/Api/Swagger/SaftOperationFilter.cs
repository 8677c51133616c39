/*
 * Sets Swagger default values on parameters of two operations, picked out by operation id. For
 * PrintDocument, isPrinter defaults to false. For SAFT_Get, it sets getExtendedInfo, a date pair
 * derived from one month before today, the version, the SAFT type, the simplified flag and the
 * transmission status. A default is written only when the parameter has none, so defaults set
 * elsewhere are kept.
 */
using System;
using System.Web.Http.Description;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Extensions;
using Swashbuckle.Swagger;
namespace Api.Swagger {
    internal class SaftOperationFilter : IOperationFilter
    {
        private const string PrintDocumentOperationId = "PrintDocument";
        private const string ItemTransactionOperationId = "GetItemTransactionV3";
        private const string SaftGetOperationId = "SAFT_Get";
        private const string VersionParameter = "Version";
        private const string DefaultVersion = "1.04";
        private const string InitialDateParameter = "InitialDate";
        private const string FinalDateParameter = "FinalDate";
        private const string SaftSimplifiedParameter = "SaftSimplified";
        private const string DateFormat = "yyyy-MM-dd";
        private const string SaftTypeParameter = "SaftType";
        /// <summary>
        /// Emitted through ToString(), so the default shows the member name SaftERP rather than its
        /// numeric value.
        /// </summary>
        private const Enums.SaftTypeEnum DefaultSaftType = Enums.SaftTypeEnum.SaftERP;
        private const string TransmissionStatusParameter = "TransmissionStatus";
        private const Enums.TransmissionStatusEnum DefaultTransmissionStatus = Enums.TransmissionStatusEnum.Testing;
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            // Operations with no parameter list are left untouched.
            if (operation.parameters == null) return;
            foreach (var parameter in operation.parameters)
            {
                // The operation id is tested inside the loop, so every parameter of every
                // operation runs through these checks, and only matching names on the two ids are
                // changed.
                if (operation.operationId == "PrintDocument")
                {
                    if (parameter.name == "isPrinter" && parameter.@default == null)
                    {
                        parameter.@default = false;
                    }
                }

                if (operation.operationId == "SAFT_Get")
                {
                    if (parameter.name == "getExtendedInfo" && parameter.@default == null)
                    {
                        parameter.@default = "A";
                    }
                }

                if (operation.operationId == "SAFT_Get")
                {
                    if (parameter.name == "InitialDate" && parameter.@default == null)
                    {
                        // This runs in local time each time Apply runs. AddMonths(-1) clamps the
                        // day, so on 31 March it yields 28 or 29 February before ToStartMonth and
                        // the yyyy-MM-dd formatting.
                        parameter.@default = DateTime.Now.Date.AddMonths(-1).ToStartMonth()
                            .Date.ToString("yyyy-MM-dd");
                    }

                    if (parameter.name == "FinalDate" && parameter.@default == null)
                    {
                        // This starts from the same shifted date as InitialDate but goes through
                        // ToEndMonth instead.
                        parameter.@default = DateTime.Now.Date.AddMonths(-1).ToEndMonth().Date
                            .ToString("yyyy-MM-dd");
                    }

                    if (parameter.name == "Version" && parameter.@default == null)
                    {
                        parameter.@default = DefaultVersion;
                    }

                    if (parameter.name == SaftTypeParameter && parameter.@default == null)
                    {
                        parameter.@default = DefaultSaftType.ToString();
                    }

                    if (operation.operationId == "SAFT_Get" && parameter.name == "SaftSimplified" && parameter.@default == null)
                    {
                        parameter.@default = true;
                    }

                    if (parameter.name == "TransmissionStatus" && parameter.@default == null)
                    {
                        parameter.@default = DefaultTransmissionStatus.ToString();
                    }
                }
            }
        }
    }
}
