/*
 * Finds or creates customers in the Sage back end through SmartApp.SageControllers, and maps
 * document models such as contracts, addresses and bank accounts onto party entities.
 * GetOrCreateCustomer is the main path. It looks a customer up by ID, then by tax ID, then by
 * e-mail, and then posts a new one, patches the one it found or leaves it as it is. Finally it
 * reads the full record back into the response. The private Get returns the controller answer
 * unchanged unless it throws, while Post and Patch turn any non-OK answer into InternalServerError
 * and, on success, reduce Data to the customer ID. GetCustomerZoneID and GetCustomerZone pick a
 * tax zone from a country code and VAT flags, using the cached region list.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Net.Http;
using XDPeople.Entities;
using XDPeople.Utils;
using VelvaTo.Core;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Utilities;
using Newtonsoft.Json;
using VelvaTo.Core.Enums;
using Address = VelvaTo.Core.Models.Address;
using Customer = VelvaTo.Core.Models.Customer;

namespace VelvaTo.XD.Helpers
{
    /// <summary>
    /// Helper methods to handle and get customer documents
    /// </summary>
    public class CustomerHelper
    {
        /// <summary>
        /// All controller calls and all logging in this class go through this instance.
        /// </summary>
        private readonly ISmartApp SmartApp;
        /// <summary>
        /// GetOrCreateCustomer appends the ID of each customer it posts successfully; customers
        /// that were found or patched are not added, and nothing in this class clears the list.
        /// </summary>
        public List<double> CreatedEntities { get; set;} = new List<double>();
        /// <summary>
        /// KeyId values searched in GlobalVars.GlobalListRegions by GetCustomerZoneID: INT when
        /// PartyHelper.GetCountryIDInUE finds the country, OUT for every other foreign code.
        /// </summary>
        private const string _TaxRegionIntraCommunityKeyId = "INT";
        private const string _TaxRegionOtherMarketsKeyId = "OUT";

        public CustomerHelper(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        /// <summary>
        /// Returns the controller response as is, whatever its status. Only an exception is
        /// converted: it is logged with its inner message and stack trace, and it comes back as
        /// InternalServerError with the exception object as Data.
        /// </summary>
        private SmartResponse Get(double customerID)
        {
            try
            {
                // Callers treat a null response or any non-OK status as "not found".
                return SmartApp.SageControllers.Customer.Get(customerID);
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, "CustomerHelper Get. Error: " + ex.Message + ". InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". StackTrace: " + ex.StackTrace);
                return new SmartResponse() { Status = HttpStatusCode.InternalServerError, Data = ex };
            }
        }

        /// <summary>
        /// On success, Data becomes just the new customer's CustomerID, which GetOrCreateCustomer
        /// unboxes as a double. An exception from the controller call itself is raised before the
        /// try and so reaches the caller.
        /// </summary>
        private SmartResponse Post(Customer customer)
        {
            SmartResponse result = new SmartResponse();

            var smartResponse = SmartApp.SageControllers.Customer.Post(customer);
            try
            {
                if (smartResponse.Status == HttpStatusCode.OK)
                {
                    // The cast expects an OK answer to carry a Customer; any other type throws
                    // InvalidCastException, and the catch below turns that into
                    // InternalServerError.
                    result = new SmartResponse
                    {
                        Status = HttpStatusCode.OK,
                        Data = ((Customer)smartResponse.Data).CustomerID
                    };
                }
                else
                {
                    // Serializing the whole response puts both the status and the error payload in
                    // the log, and the original Data is handed back to the caller.
                    SmartApp.Logger.Error("CustomerHelper Post failed: " + JsonConvert.SerializeObject(smartResponse));
                    result = new SmartResponse() { Status = HttpStatusCode.InternalServerError, Data = smartResponse.Data };
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, "CustomerHelper Post. Error: " + ex.Message + ". InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". StackTrace: " + ex.StackTrace);
                result = new SmartResponse() { Status = HttpStatusCode.InternalServerError, Data = ex };
            }
            return result;
        }

        /// <summary>
        /// Works like Post, but reads the ID from a JSON view of Data, so any object with a
        /// CustomerID member is accepted. A non-OK answer becomes InternalServerError and keeps the
        /// controller's Data.
        /// </summary>
        private SmartResponse Patch(Customer customer, bool loadExistingObject = false, bool useReflectionMethodToSearchForProperties = false)
        {
            var smartResponse = SmartApp.SageControllers.Customer.Patch(customer);
            try
            {
                if (smartResponse.Status == HttpStatusCode.OK)
                {
                    var result = new SmartResponse { Status = HttpStatusCode.OK };
                    // Data is turned into a JSON object, so the ID is read by token name and
                    // converted to double to match the IDs used elsewhere.
                    var jObject = Newtonsoft.Json.Linq.JObject.FromObject(smartResponse.Data);
                    result.Data = Convert.ToDouble(jObject.SelectToken("CustomerID"));
                    return result;
                }
                else
                {
                    SmartApp.Logger.Error("CustomerHelper Patch failed: " + JsonConvert.SerializeObject(smartResponse));
                    return new SmartResponse() { Status = HttpStatusCode.InternalServerError, Data = smartResponse.Data };
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, "CustomerHelper Patch. Error: " + ex.Message + ". InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". StackTrace: " + ex.StackTrace);
                return new SmartResponse() { Status = HttpStatusCode.InternalServerError, Data = ex };
            }
        }

        #region NewContractList
        /// <summary>
        /// Copies the ten listed contract fields one to one into a new CustomerContract and reads
        /// no instance state; a null contractList throws NullReferenceException.
        /// </summary>
        public CustomerContract NewContractList(ContractList contractList)
        {
            return new CustomerContract()
            {
                CustomerID = contractList.CustomerID,
                CustomerContractID = contractList.CustomerContractID,
                DocumentToCreate = contractList.DocumentToCreate,
                WarehouseID = contractList.WarehouseID,
                InitialDate = contractList.InitialDate,
                FinalDate = contractList.FinalDate,
                NextContractDate = contractList.NextContractDate,
                ContractTaxIncluded = contractList.ContractTaxIncluded,
                SerialToCreate = contractList.SerialToCreate,
                PriceLineID = contractList.PriceLineID
            };
        }
        #endregion NewContractList

        #region Party Address Addition
        /// <summary>
        /// AddressID and AddressType come from the arguments. From docAddress only AddressLine1,
        /// AddressLine2, CountryID and PostalCode are taken, so any other address data is not
        /// carried over.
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
        #endregion

        #region Party Bank Account Addition
        /// <summary>
        /// Method to create a PartyBankAccount object from a BankAccount object
        /// </summary>
        /// <param name="docBankAccount">Document bank account to copy new Party Bank Account Object</param>
        /// <param name="bankAccountId">Bank account id</param>
        /// <returns>new PartyBankAccount entity</returns>
        public static PartyBankAccount NewPartyBankAccount(BankAccount docBankAccount, int bankAccountId)
        {
            // Each property is assigned straight from the source, with no conversion or
            // validation.
            return new PartyBankAccount()
            {
                AccessPassword = docBankAccount.AccessPassword,
                AccountCheckDigit = docBankAccount.AccountCheckDigit,
                AccountNumber = docBankAccount.AccountNumber,
                AllowedOverdraw = docBankAccount.AllowedOverdraw,
                BankAccountKey = docBankAccount.BankAccountKey,
                BankCode = docBankAccount.BankCode,
                BankName = docBankAccount.BankName,
                BankSwift = docBankAccount.BankSwift,
                BorrowingRate = docBankAccount.BorrowingRate,
                BranchCode = docBankAccount.BranchCode,
                CCardAccountPayDay = docBankAccount.CCardAccountPayDay,
                CCardAccountReferenceDay = docBankAccount.CCardAccountReferenceDay,
                CountryName = docBankAccount.CountryName,
                CurrencyExchange = docBankAccount.CurrencyExchange,
                CurrencyFactor = docBankAccount.CurrencyFactor,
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
                RemittanceAccount = docBankAccount.RemittanceAccount,
                RemittanceSuffix = docBankAccount.RemittanceSuffix,
                RemittanceSuffix58 = docBankAccount.RemittanceSuffix58,
                UsedAsRemittanceDefault = docBankAccount.UsedAsRemittanceDefault,
                UsedInBankReceipt = docBankAccount.UsedInBankReceipt
            };
        }
        #endregion Party Bank Accounts List

        #region Check if Customer ID changes
        /// <summary>
        /// Gets a Sage Customer returned from the API or creates the Customer (if it doesn't exist).
        /// </summary>
        /// <param name="customerModel">Customer object</param>
        /// <returns>Smart Response with the API result (in case the Customer exists the status code is OK)</returns>
        public SmartResponse GetOrCreateCustomer(Customer customerModel, bool patchCustomer, bool federalTaxIdIsMandatory = true, bool emailIsMandatory = true)
        {
            /// check if customer exists
            var result = new SmartResponse() { Status = HttpStatusCode.NotFound };
            Customer customerModelToCreate = null;
            try
            {
                // 0 means "no customer" in every later branch; it changes only when a lookup, a
                // post or a patch produces an ID.
                double customerId = 0;
                
                customerModelToCreate = new Customer
                {
                    CustomerID = customerModel.CustomerID,
                    OrganizationName = customerModel.OrganizationName,
                    Email = customerModel.Email,
                    FederalTaxId = customerModel.FederalTaxId,
                    CountryID = customerModel.CountryID, // Needed to get zone id
                    ProvinceID = customerModel.ProvinceID,
                    LocalityID = Convert.ToDouble(customerModel.LocalityID),
                    SalesmanId = customerModel.SalesmanId, // Salesperson Code
                    ZoneID = customerModel.ZoneID,
                    CarrierID = customerModel.CarrierID, // Shipping Method Code
                    PaymentID = customerModel.PaymentID, // Payment Code -> API doesn't allow POST operation with PaymentID or MethodOfPayment
                    TenderID = customerModel.TenderID, // the value 0 points to none field name, but the field doesn't exists, TenderID doesn't setup
                    PriceLineID = customerModel.PriceLineID, // Price Code
                    EntityFiscalStatusID = customerModel.EntityFiscalStatusID,
                    LimitType = customerModel.LimitType,
                    AddressLine1 = customerModel.AddressLine1,
                    AddressLine2 = customerModel.AddressLine2,
                    PostalCode = customerModel.PostalCode,
                    Telephone1 = customerModel.Telephone1,
                    Telephone2 = customerModel.Telephone2,
                    Telephone3 = customerModel.Telephone3,
                    Telephone4 = customerModel.Telephone4,
                    MobileTelephone1 = customerModel.MobileTelephone1,
                    MobileTelephone2 = customerModel.MobileTelephone2,
                    City = customerModel.City
                };

                // First lookup, by the given CustomerID, accepted only when Get answers OK. A
                // failed or thrown Get leaves customerId at 0, so the tax ID and e-mail searches
                // still run.
                if (customerId == 0 && customerModel.CustomerID != 0)
                {
                    // Search the customer by ID
                    SmartResponse response = this.Get(customerModel.CustomerID);
                    if (response?.Status == HttpStatusCode.OK)
                    {
                        customerId = customerModel.CustomerID;
                    }
                }
                // Second lookup, an exact FederalTaxId match through a GetList filter; it is
                // skipped for blank tax IDs.
                if (customerId == 0 && !string.IsNullOrWhiteSpace(customerModel.FederalTaxId))
                {
                    // Search the customer by VAT number (for non portuguese countries assume input is valid) 
                    bool isPortugal = customerModel.CountryID?.ToLower().Equals(Defaults.CountryID) == true;
                    // && binds tighter than ||, so this reads "(Portugal and valid NIF) or not
                    // Portugal". A Portuguese tax ID that fails NifUtility.IsValidContrib skips
                    // this search, and the e-mail search decides.
                    if (isPortugal && NifUtility.IsValidContrib(customerModel.FederalTaxId, "prt") || !isPortugal) // vat in portugal validation
                    {
                        SmartResponse customerList = SmartApp.SageControllers.Customer.GetList(new List<EntityFilterCondition> { new EntityFilterCondition { Property = "FederalTaxId", Operator = "==", Value = customerModel.FederalTaxId } });
                        if (customerList.Status == HttpStatusCode.OK)
                        {
                            // Only the first match is used. If several customers share the tax ID,
                            // the order the list comes back in decides which one is taken.
                            var customerWithFederaTaxId = ((IEnumerable<Customer>)customerList.Data).FirstOrDefault();
                            if (customerWithFederaTaxId != null)
                            {
                                customerId = customerWithFederaTaxId.CustomerID;
                            }
                        }
                    }
                }
                // Last lookup, by exact e-mail; it is reached only when neither the ID nor the tax
                // ID found a customer.
                if (customerId == 0 && !string.IsNullOrWhiteSpace(customerModel.Email))
                {
                    // Search the customer by e-mail
                    SmartResponse customerList = SmartApp.SageControllers.Customer.GetList(new List<EntityFilterCondition> { new EntityFilterCondition { Property = "Email", Operator = "==", Value = customerModel.Email } });
                    if (customerList.Status == HttpStatusCode.OK)
                    {
                        var customerWithEmail = ((IEnumerable<Customer>)customerList.Data).FirstOrDefault();
                        if (customerWithEmail != null)
                        {
                            customerId = customerWithEmail.CustomerID;
                        }
                    }
                }
                // True only when no customer was found and each mandatory field is present.
                // Example: with federalTaxIdIsMandatory true and an empty FederalTaxId, the result
                // is false, so with customerId 0 the final else sets BadRequest and Data ends up
                // null. With the flag false, the same input is posted.
                bool customerCreationConditionsMet = ((customerId == 0) && (federalTaxIdIsMandatory && !string.IsNullOrWhiteSpace(customerModel.FederalTaxId) || !federalTaxIdIsMandatory) && (emailIsMandatory && !string.IsNullOrWhiteSpace(customerModel.Email) || !emailIsMandatory));
                if (customerCreationConditionsMet) // customer didn't exist or criteria not met
                {
                    /// Customer object suffices for the partial post intended for creation
                    var responsePost = this.Post(customerModelToCreate);
                    // If the post fails, result keeps its initial NotFound status and customerId
                    // stays 0, so Data ends up null.
                    if (responsePost.Status == HttpStatusCode.OK)
                    {
                        result.Status = responsePost.Status;
                        // This unboxing needs Post's Data to be a boxed double; otherwise
                        // InvalidCastException is caught below and Data keeps the input model.
                        customerId = (double)responsePost.Data;
                        CreatedEntities.Add(customerId);
                    }
                }
                else if (customerId != 0 && patchCustomer)
                {
                    // The found ID replaces whatever CustomerID the input carried, so a match by
                    // tax ID or e-mail patches that stored customer.
                    customerModelToCreate.CustomerID = customerId;
                    var responsePatch = this.Patch(customerModelToCreate, loadExistingObject: true, useReflectionMethodToSearchForProperties: true);
                    // If the patch fails, Status stays NotFound but customerId still holds the
                    // found ID, so the full record is still read back into Data.
                    if (responsePatch.Status == HttpStatusCode.OK)
                    {
                        result.Status = responsePatch.Status;
                        customerId = (double)responsePatch.Data;
                    }
                }
                else if (customerId != 0)
                {
                    // Customer exists and doesn't require patch (OK status)
                    result.Status = HttpStatusCode.OK;
                }
                else
                {
                    // Customer already existed, but the insertion/update conditions could not be reached --> bad request
                    result.Status = HttpStatusCode.BadRequest;
                }
                // get back the whole customer object
                customerModel = customerId == 0 ? null : (Customer)SmartApp.SageControllers.Customer.Get(customerId)?.Data;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers see only Status and Data.
                var errorMessage = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                SmartApp.Logger.Error(ex, errorMessage);
            }
            finally
            {
                // This runs on every path. Normally Data is the record read back from Sage, or
                // null when no ID was found or created. If an exception occurs before that
                // read-back, Data keeps the caller's input model and Status keeps whatever was set
                // so far, usually NotFound.
                result.Data = customerModel;
            }
            return result;
        }
        #endregion Check if Customer ID changes

        #region Tax Regions
        /// <summary>
        /// Returns zone 1 for an empty or home country, or when foreign rates are off and either
        /// VAT flag is set. Otherwise it picks INT or OUT by whether GetCountryIDInUE finds the
        /// country, and takes that region's Id from the cache. Example: for " es " with
        /// useForeignTaxRate false and both flags false, the code is trimmed, both early returns
        /// are skipped, and the zone comes from the region lookup.
        /// </summary>
        public short GetCustomerZoneID(string countryID, bool useForeignTaxRate, bool invoiceHasVAT = false, bool doNotUseForeignTaxRateAndIgnoreVAT = false)
        {
            // Note: Default zone ID will be Portugal (i.e. ID = 1) in case our parameters do not suffice to determine the customer's tax region
            short zoneID = 1;
            if (string.IsNullOrWhiteSpace(countryID) || countryID.Trim().Equals(Defaults.CountryID, StringComparison.InvariantCultureIgnoreCase))
            {
                return zoneID;
            }
            // With useForeignTaxRate true this never returns early, whatever the two flags say.
            if (!useForeignTaxRate && (invoiceHasVAT || doNotUseForeignTaxRateAndIgnoreVAT))
            {
                return zoneID;
            }

            // GetCountryIDInUE runs a database query on each call; an empty result, including for
            // a rejected code, selects OUT.
            bool isEuropeanCountry = !string.IsNullOrEmpty(PartyHelper.GetCountryIDInUE(countryID.Trim()));
            string regionKeyId = isEuropeanCountry ? _TaxRegionIntraCommunityKeyId : _TaxRegionOtherMarketsKeyId;
            // Only the cached list is searched and it is not reloaded here, so a missing INT or
            // OUT entry falls back to 1 with a warning.
            var regionFoundInCache = GlobalVars.GlobalListRegions.FirstOrDefault(fod => string.Equals(fod.KeyId, regionKeyId, StringComparison.InvariantCultureIgnoreCase));

            if (regionFoundInCache != null)
            {
                zoneID = (short)regionFoundInCache.Id;
            }
            else
            {
                SmartApp.Logger.Warn($"{nameof(GetCustomerZoneID)} - tax region {regionKeyId} not found for country {countryID}, using region {zoneID}.");
            }
            return zoneID;
        }

        /// <summary>
        /// Loads the Zone for the ID computed above; when that ID is 0 it returns null without
        /// calling the controller. The Data of the Get answer is cast to Zone without checking
        /// Status.
        /// </summary>
        public Zone GetCustomerZone(string countryID, bool useForeignTaxRate, bool invoiceHasVAT = false, bool doNotUseForeignTaxRateAndIgnoreVAT = false)
        {
            Zone customerZone = null;
            var zoneID = GetCustomerZoneID(countryID, useForeignTaxRate, invoiceHasVAT, doNotUseForeignTaxRateAndIgnoreVAT);
            if (zoneID != default)
            {
                customerZone = (Zone)SmartApp.SageControllers.Zone.Get(zoneID).Data;
            }
            return customerZone;
        }
        #endregion Tax Regions

    }
}
