/*
 * Checks whether an item transaction with a given document, serial and contract reference number
 * exists, and returns the Sage controller's SmartResponse as the answer.
 */
namespace VelvaTo.Sage50c.Helpers
{
    using VelvaTo.Core.Enums;
    using VelvaTo.Core.Localization;
    using VelvaTo.Core.Models;
    using VelvaTo.Core.Utilities;
    using VelvaTo.XD.Interfaces;
    using System;
    using System.Net;
    using static Core.Enums.Enums;


    public class TransactionHelper
    {
        readonly ISmartApp SmartApp;

        public TransactionHelper(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }


        #region "Public Functions"

        public SmartResponse ContractNumberExists(DocumentTypeEnum documentType, string transDoc, string transSerial, string contractReferenceNumber)
        {
            // NotFound is the default, and it is what every document type other than ITM gets
            // back.
            SmartResponse response = new SmartResponse() { Status = HttpStatusCode.NotFound };

            try
            {
                #region "Related Models"

                int result = 0;

                #endregion

                #region "Database Routines"

                if (documentType == DocumentTypeEnum.ITM) //Item Transaction
                {
                    // For ITM the Get response replaces the default entirely, so its status and
                    // data decide the outcome.
                    response = SmartApp.SageControllers.ItemTransaction.Get<ItemTransaction>(transDoc, transSerial, contractReferenceNumber);
                }

                #endregion

                #region "Validation"

                if (result != 0)
                {
                    response.Data = Global.ErrorDocumentWithSameContractReferenceNumberFound.Replace("#contractReferenceNumber#", contractReferenceNumber);
                    response.Status = HttpStatusCode.Found;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Extract the business exception details
                string errorMessage = $"TransactiontHelper.{nameof(ContractNumberExists)} Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";

                // Only the status changes on failure. Data keeps whatever the response held before
                // the exception, and the details go to the logger rather than to the caller.
                response.Status = HttpStatusCode.InternalServerError;

                //Write the error and return as default status 500
                SmartApp.Logger.Error(ex, errorMessage);
            }

            return response;
        }

        #endregion
    }

}
