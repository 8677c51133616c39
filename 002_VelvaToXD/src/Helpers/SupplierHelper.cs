/*
 * Finds, creates or updates a supplier through the supplier controller on ISmartApp and returns
 * the stored record. GetOrCreateSupplier copies the caller's model into a new Supplier whose
 * address and bank account lists come from NewPartyAddress and NewPartyBankAccount. It then
 * settles on an ID: the supplied one if a lookup confirms it, otherwise a new one from Post,
 * optionally refreshing an existing record with Patch. It finishes by fetching the supplier by
 * that ID, so callers get the stored version or null. Post and Patch reduce the controller's reply
 * to the numeric SupplierID, and IDs of new suppliers accumulate in CreatedEntities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelvaTo.Core;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Lib.Classes;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelvaTo.XD.Helpers
{
    public class SupplierHelper
    {
        private readonly ISmartApp SmartApp;

        /// <summary>
        /// IDs of suppliers created by successful Post calls in GetOrCreateSupplier, appended
        /// across calls and not cleared by this class; patched or merely found suppliers are not
        /// added.
        /// </summary>
        public List<double> CreatedEntities { get; set; } = new List<double>();

        public SupplierHelper(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        /// <summary>
        /// Any exception becomes an InternalServerError response carrying the exception as Data, so
        /// callers only need to test Status.
        /// </summary>
        private SmartResponse Get(double SupplierID)
        {
            try
            {
                return this.SmartApp.SageControllers.Supplier.Get(SupplierID);
            }
            catch (Exception ex)
            {
                this.SmartApp.Logger.Error(ex, $"SupplierHelper Get. Error: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}");

                return new SmartResponse() { Status = System.Net.HttpStatusCode.InternalServerError, Data = ex };
            }
        }
        private SmartResponse Post(Supplier Supplier)
        {
            SmartResponse response;

            // The controller call sits outside the try, so an exception it throws reaches the
            // caller; only the ID extraction below is guarded.
            response = this.SmartApp.SageControllers.Supplier.Post(Supplier);

            try
            {
                // The reply's Data becomes a JObject and its SupplierID token is converted to
                // double; a missing token gives 0, and a value that cannot convert throws into the
                // catch. Any non-OK reply is reported as InternalServerError while keeping the
                // controller's Data.
                if (response.Status == System.Net.HttpStatusCode.OK)
                    return new SmartResponse() { Status = System.Net.HttpStatusCode.OK, Data = Convert.ToDouble(JObject.FromObject(response.Data).SelectToken("SupplierID")) };
                else
                    return new SmartResponse() { Status = System.Net.HttpStatusCode.InternalServerError, Data = response.Data };
            }
            catch (Exception ex)
            {
                this.SmartApp.Logger.Error(ex, $"SupplierHelper Post. Error: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}");

                return new SmartResponse() { Status = System.Net.HttpStatusCode.InternalServerError, Data = ex };
            }
        }
        /// <summary>
        /// Same shape as Post; loadExistingObject is passed to the controller unchanged.
        /// </summary>
        private SmartResponse Patch(Supplier Supplier, bool loadExistingObject = false)
        {
            SmartResponse response;

            response = this.SmartApp.SageControllers.Supplier.Patch(Supplier, loadExistingObject);

            try
            {
                if (response.Status == System.Net.HttpStatusCode.OK)
                {
                    return new SmartResponse() { Status = System.Net.HttpStatusCode.OK, Data = Convert.ToDouble(JObject.FromObject(response.Data).SelectToken("SupplierID")) };
                }
                else
                {
                    return new SmartResponse() { Status = System.Net.HttpStatusCode.InternalServerError, Data = response.Data };
                }
            }
            catch (Exception ex)
            {
                this.SmartApp.Logger.Error(ex, $"SupplierHelper Patch. Error: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}");

                return new SmartResponse() { Status = System.Net.HttpStatusCode.InternalServerError, Data = ex };
            }
        }

        /// <summary>
        /// Maps a document address to a party address with the caller's ID and type;
        /// GetOrCreateSupplier uses ID 1 for Main and 2 for Shipping.
        /// </summary>
        public static PartyAddress NewPartyAddress(Address docAddress, Enums.AddressTypeEnum addressType, int addressId)
        {
            return new PartyAddress()
            {
                AddressID = addressId,
                AddressLine1 = docAddress.AddressLine1,
                AddressLine2 = docAddress.AddressLine2,
                AddressType = addressType,
                CountryID = docAddress.CountryID,
                PostalCode = docAddress.PostalCode
            };
        }
        /// <summary>
        /// Copies the bank account field by field, except that CountryId is always
        /// Defaults.CountryID and CurrencyId is always "EUR", whatever the source's country or
        /// CurrencyID.
        /// </summary>
        public static PartyBankAccount NewPartyBankAccount(BankAccount docBankAccount, int bankAccountId)
        {
            return new PartyBankAccount
            {
                AccessPassword = docBankAccount.AccessPassword,
                AccountCheckDigit = docBankAccount.AccountCheckDigit,
                AccountNumber = docBankAccount.AccountNumber,
                AllowedOverdraw = docBankAccount.AllowedOverdraw,
                BankAccountId = bankAccountId,
                BankAccountKey = docBankAccount.BankAccountKey,
                BankCode = docBankAccount.BankCode,
                BankId = docBankAccount.BankID,
                BankName = docBankAccount.BankName,
                BankSwift = docBankAccount.BankSwift,
                BorrowingRate = docBankAccount.BorrowingRate,
                BranchCode = docBankAccount.BranchCode,
                CCardAccountPayDay = docBankAccount.CCardAccountPayDay,
                CCardAccountReferenceDay = docBankAccount.CCardAccountReferenceDay,
                CCardCurrentAccountId = docBankAccount.CCardCurrentAccountID,
                CountryId = Defaults.CountryID,
                CountryName = docBankAccount.CountryName,
                CurrencyExchange = docBankAccount.CurrencyExchange,
                CurrencyFactor = docBankAccount.CurrencyFactor,
                CurrencyId = "EUR",
                DefaultBankAccount = docBankAccount.DefaultBankAccount,
                Description = docBankAccount.Description,
                DirectDebitAuthorization = docBankAccount.DirectDebitAuthorization,
                DirectDebitFinalMonth = docBankAccount.DirectDebitFinalMonth,
                DirectDebitFinalYear = docBankAccount.DirectDebitFinalYear,
                DirectDebitMaximumAmount = docBankAccount.DirectDebitMaximumAmount,
                DirectDebitStatus = docBankAccount.DirectDebitStatus,
                DirectDebitWithBoundaries = docBankAccount.DirectDebitWithBoundaries,
                DiscBillsHandlingCharge = docBankAccount.DiscBillsHandlingCharge,
                DiscBillsInterestRate = docBankAccount.DiscBillsInterestRate,
                DoNotExpressInReport = docBankAccount.DoNotExpressInReport,
                FormattedDAN = docBankAccount.FormattedDAN,
                FormattedIBAN = docBankAccount.FormattedIBAN,
                Inactive = docBankAccount.Inactive,
                LendingRate = docBankAccount.LendingRate,
                MaximumBalance = docBankAccount.MaximumBalance,
                MinimumBalance = docBankAccount.MinimumBalance,
                PartyAddressId = docBankAccount.PartyAddressID,
                PartyId = docBankAccount.PartyID,
                RemittanceAccount = docBankAccount.RemittanceAccount,
                RemittanceSuffix = docBankAccount.RemittanceSuffix,
                RemittanceSuffix58 = docBankAccount.RemittanceSuffix58,
                UsedAsRemittanceDefault = docBankAccount.UsedAsRemittanceDefault,
                UsedInBankReceipt = docBankAccount.UsedInBankReceipt
            };
        }

        /// <summary>
        /// Returns the stored supplier, or null when no ID was confirmed or created, the final
        /// fetch fails, or any step throws. federalTaxIdIsMandatory and emailIsMandatory only gate
        /// creation; patchSupplier only matters when an existing ID was confirmed.
        /// </summary>
        public Supplier GetOrCreateSupplier(Supplier SupplierModel, bool patchSupplier, bool federalTaxIdIsMandatory = true, bool emailIsMandatory = true)
        {
            Supplier SageModel = null;

            try
            {
                // Stays 0 until an ID is confirmed by lookup or returned by Post; 0 means no
                // supplier and steers every branch below.
                double SupplierID = 0;

                // A fresh object holding only the listed scalar fields of the caller's model; its
                // address and bank account lists are filled below.
                SageModel = new Supplier
                {
                    SupplierID = SupplierModel.SupplierID,
                    OrganizationName = SupplierModel.OrganizationName,
                    Email = SupplierModel.Email,
                    FederalTaxId = SupplierModel.FederalTaxId,
                    CountryID = SupplierModel.CountryID,
                    ProvinceID = SupplierModel.ProvinceID,
                    LocalityID = SupplierModel.LocalityID,
                    ZoneID = SupplierModel.ZoneID,
                    PaymentID = SupplierModel.PaymentID,
                    TenderID = SupplierModel.TenderID,
                    EntityFiscalStatusID = SupplierModel.EntityFiscalStatusID,
                    AddressLine1 = SupplierModel.AddressLine1,
                    AddressLine2 = SupplierModel.AddressLine2,
                    PostalCode = SupplierModel.PostalCode,
                    Telephone1 = SupplierModel.Telephone1,
                    Telephone2 = SupplierModel.Telephone2,
                    Telephone3 = SupplierModel.Telephone3,
                    Telephone4 = SupplierModel.Telephone4,
                    MobileTelephone1 = SupplierModel.MobileTelephone1,
                    MobileTelephone2 = SupplierModel.MobileTelephone2
                };


                // Either address may be absent, so a supplier with only a shipping address gets a
                // single entry with ID 2.
                if (SupplierModel.BillingAddress != null)
                {
                    SageModel.PartyInfo.AddressList.Add(
                        NewPartyAddress(SupplierModel.BillingAddress, Enums.AddressTypeEnum.Main, 1));
                }

                if (SupplierModel.ShippingAddress != null)
                {
                    SageModel.PartyInfo.AddressList.Add(
                        NewPartyAddress(SupplierModel.ShippingAddress, Enums.AddressTypeEnum.Shipping, 2));
                }

                // A null BankAccounts list throws here and the outer catch returns null. Account
                // IDs are 1-based in list order, so three accounts get 1, 2 and 3.
                for (int i = 0; i < SupplierModel.BankAccounts.Count; i++)
                {
                    BankAccount BankAccountModel = SupplierModel.BankAccounts[i];

                    if (string.IsNullOrEmpty(BankAccountModel.CurrencyID))
                    {
                        // A blank CurrencyID takes the engine's base currency; NewPartyBankAccount
                        // does not read CurrencyID, so this value does not reach the
                        // PartyBankAccount.
                        BankAccountModel.CurrencyID = this.SmartApp.Engine.SystemSettings.BaseCurrency.CurrencyID;
                    }

                    SageModel.PartyInfo.AccountList.Add(NewPartyBankAccount(BankAccountModel, i + 1));
                }

                // Get turns exceptions into a response object rather than null, so the supplied ID is
                // taken only when the lookup answers OK.
                if (SupplierID == 0 && SupplierModel.SupplierID != 0 && Get(SupplierModel.SupplierID)?.Status == System.Net.HttpStatusCode.OK)
                    SupplierID = SupplierModel.SupplierID;

                if (SupplierID == 0 && !string.IsNullOrWhiteSpace(SupplierModel.FederalTaxId))
                {
                    bool isOriginCountryPT = SupplierModel.CountryID?.ToLower().Equals(Defaults.CountryID) == true;

                    bool isInvalidNIF = isOriginCountryPT && !NifUtility.IsValidContrib(SupplierModel.FederalTaxId, "prt");
                }

                // Creates when no existing ID was found and both the tax ID and the email are each
                // present or not required. With both flags left at their default of true, the
                // supplier is posted only if both are present.
                if (SupplierID == 0 && ((!string.IsNullOrWhiteSpace(SupplierModel.FederalTaxId) || !federalTaxIdIsMandatory) && (!string.IsNullOrWhiteSpace(SupplierModel.Email) || !emailIsMandatory)))
                {
                    // On OK the new ID is kept and recorded in CreatedEntities; on failure
                    // SupplierID stays 0 and the method returns null. For example, with
                    // federalTaxIdIsMandatory false, a blank tax ID and a present email, the
                    // supplier is still posted.
                    SmartResponse response = this.Post(SageModel);
                    if (response.Status == System.Net.HttpStatusCode.OK)
                    {
                        SupplierID = (double)response.Data;
                        this.CreatedEntities.Add(SupplierID);
                    }
                }
                else
                {
                    // Also reached when no ID was found but a required tax ID or email is missing;
                    // then nothing is sent and the method ends with null.
                    if (SupplierID != 0 && patchSupplier)
                    {
                        SageModel.SupplierID = SupplierID;

                        // A failed patch leaves SupplierID unchanged, so the existing record is
                        // still fetched and returned.
                        SmartResponse response = this.Patch(SageModel, false);
                        if (response.Status == System.Net.HttpStatusCode.OK)
                        {
                            SupplierID = (double)response.Data;
                        }
                    }
                }

                // Discards the built model so the return value is only the record read back from
                // the controller, or null.
                SageModel = null;

                if (SupplierID != 0)
                {
                    // Calls the controller directly instead of the Get wrapper, so an exception
                    // here goes to the outer catch and yields null.
                    SmartResponse response = this.SmartApp.SageControllers.Supplier.Get(SupplierID);
                    if (response?.Status == System.Net.HttpStatusCode.OK)
                    {
                        SageModel = (Supplier)response.Data;
                    }
                }

                return SageModel;
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown; the caller only sees a null result.
                string errorMessage = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                this.SmartApp.Logger.Error(ex, errorMessage);
                SageModel = null;
            }

            return SageModel;
        }

        /// <summary>
        /// A null or non-OK response gives an empty list; exceptions from GetList are not caught
        /// here. Items are sorted by SupplierID ascending, Value is the ID cast to int, dropping
        /// any fraction, and supplier 12 reads as "12 - " followed by its OrganizationName.
        /// </summary>
        public List<ComboboxItem> GetListOfSuppliers()
        {
            List<ComboboxItem> supplierList = new List<ComboboxItem>();
            List<Supplier> SupplierList = null;

            SmartResponse response = this.SmartApp.SageControllers.Supplier.GetList();
            SupplierList = response?.Status == System.Net.HttpStatusCode.OK ? (List<Supplier>)response.Data : new List<Supplier>();

            if (SupplierList != null && SupplierList.Count > 0)
                SupplierList.OrderBy(ob => ob.SupplierID).ToList().ForEach(su =>
                {
                    supplierList.Add(new ComboboxItem()
                    {
                        Value = (int)su.SupplierID,
                        Text = $"{su.SupplierID} - {su.OrganizationName}"
                    });
                });

            return supplierList;
        }
        /// <summary>
        /// Unlike GetListOfSuppliers, exceptions are caught: a thrown error returns null, while a
        /// null or non-OK response returns an empty list, so callers must handle both.
        /// </summary>
        public List<Supplier> GetListOfSupplierV2()
        {
            List<Supplier> result = null;
            try
            {
                var response = this.SmartApp.SageControllers.Supplier.GetList();
                result = response?.Status == System.Net.HttpStatusCode.OK ? (List<Supplier>)response.Data : new List<Supplier>();
            }
            catch (Exception ex)
            {
                string errorMessage = $"GetListOfSuppliers Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                this.SmartApp.Logger.Error(ex, errorMessage);
            }

            return result;
        }
    }
}
