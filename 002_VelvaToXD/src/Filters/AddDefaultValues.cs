/*
 * Swagger operation filter that pre-fills parameter defaults in the generated document for two
 * operations, matched by operationId and parameter name. Each default is written only when the
 * parameter has none, so a default set earlier is kept. The date defaults are computed from the
 * clock each time Apply runs, so they move with the current month rather than being fixed.
 */
using VelvaTo.Core.Enums;
using VelvaTo.Core.Extensions;
using Swashbuckle.Swagger;
using System;
using System.Web.Http.Description;

namespace VelvaTo.XD.Filters
{
    /// <summary>
    /// Use this if you need to specify the default value for any parameter, regardless of the operation
    /// https://stackoverflow.com/questions/42127828/swagger-specify-default-value-for-swashbuckle-swaggerdefaultvalue/42128157#42128157
    /// </summary>
    /// 
    class AddDefaultValues : IOperationFilter
    {
        #region PrintDocument
        private const string _PrintDocument = "PrintDocument";
        #endregion

        #region GetItemTransactionV3
        private const string _GetItemTransactionV3 = "GetItemTransactionV3";
        #endregion

        #region SAFT_Get
        private const string _SAFT_Get = "SAFT_Get";
        private const string _SAFT_Get_Version = "Version";
        private const string _SAFT_Get_Version_Value = "1.04";
        private const string _SAFT_Get_InitialDate = "InitialDate";
        private const string _SAFT_Get_FinalDate = "FinalDate";
        private const string _SAFT_Get_SaftSimplified = "SaftSimplified";

        /// <summary>
        /// Format shared by the InitialDate and FinalDate defaults: four-digit year, two-digit
        /// month and two-digit day, joined by hyphens.
        /// </summary>
        private const string _SAFT_Get_FinalDate_Format = "yyyy-MM-dd";
        private const string _SAFT_Get_SaftType = "SaftType";
        /// <summary>
        /// Enum defaults are written with ToString, so the document shows the member names A and M
        /// rather than numbers.
        /// </summary>
        private const Enums.SaftTypeEnum _SAFT_Get_SaftTypeValue = Enums.SaftTypeEnum.A;
        private const string _SAFT_Get_TransmissionStatus = "TransmissionStatus";
        private const Enums.TransmissionStatusEnum _SAFT_Get_TransmissionStatusValue = Enums.TransmissionStatusEnum.M;
        #endregion


        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            // Operations without parameters are left untouched.
            if (operation.parameters != null)
            {
                foreach (var param in operation.parameters)
                {
                    #region PrintDocument
                    // Each block checks operationId and name on its own, and the names differ, so
                    // a parameter matches at most one block.
                    if (operation.operationId == _GetItemTransactionV3 && param.name == _PrintDocument)
                    {
                        //For some reason, our values are not being selected by default so we force the default value
                        if (param.@default == null)
                        {
                            // Stored as a bool rather than a string, so the document shows a JSON
                            // boolean default.
                            param.@default = false;
                        }
                    }
                    #endregion

                    #region SAFT_Get
                    if (operation.operationId == _SAFT_Get && param.name == _SAFT_Get_Version)
                    {
                        if (param.@default == null)
                        {
                            param.@default = _SAFT_Get_Version_Value;
                        }
                    }

                    if (operation.operationId == _SAFT_Get && param.name == _SAFT_Get_InitialDate)
                    {
                        if (param.@default == null)
                        {
                            // Takes today's date, steps back one month and applies ToStartMonth.
                            // Run during any March, the result is based on February and is
                            // formatted as year-month-day.
                            param.@default = DateTime.Now.Date.AddMonths(-1).ToStartMonth().Date.ToString(_SAFT_Get_FinalDate_Format);
                        }
                    }

                    if (operation.operationId == _SAFT_Get && param.name == _SAFT_Get_FinalDate)
                    {
                        if (param.@default == null)
                        {
                            // Uses the same previous-month base as InitialDate but goes through
                            // ToEndMonth, so both dates come from the same month.
                            param.@default = DateTime.Now.Date.AddMonths(-1).ToEndMonth().Date.ToString(_SAFT_Get_FinalDate_Format);
                        }
                    }

                    if (operation.operationId == _SAFT_Get && param.name == _SAFT_Get_SaftType)
                    {
                        if (param.@default == null)
                        {
                            param.@default = _SAFT_Get_SaftTypeValue.ToString();
                        }
                    }

                    if (operation.operationId == _SAFT_Get && param.name == _SAFT_Get_TransmissionStatus)
                    {
                        if (param.@default == null)
                        {
                            param.@default = _SAFT_Get_TransmissionStatusValue.ToString();
                        }
                    }

                    if (operation.operationId == _SAFT_Get && param.name == _SAFT_Get_SaftSimplified)
                    {
                        if (param.@default == null)
                        {
                            // Stored as a bool, like the PrintDocument default.
                            param.@default = true;
                        }
                    }
                    #endregion
                }
            }
        }
    }
}
