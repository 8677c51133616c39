/*
 * Looks items up in Sage by ID and, when allowed, creates missing ones with a few fields before
 * reading them back. New posts an item and returns its ID as a string, where "0" means failure,
 * and records each created ID in CreatedEntities. GetOrCreateItem relies on that "0" to decide
 * whether to read the item again.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net;
using System.Net.Http;
using XDPeople.Entities;
using XDPeople.Utils;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Utilities;
using Newtonsoft.Json;
using VelvaTo.Core.Enums;
using Item = VelvaTo.Core.Models.Item;

namespace VelvaTo.XD.Helpers
{
    /// <summary>
    /// Helper methods to get and create items
    /// </summary>
    public class ItemHelper
    {
        private readonly ISmartApp SmartApp;
        public List<string> CreatedEntities { get; set; }= new List<string>();

        public ItemHelper(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        /// <summary>
        /// The returned ID is read from the ItemID token of the answer's JSON view, so the ID
        /// assigned by the API is the one used. A non-OK answer, or any exception while reading the
        /// answer, yields "0", and exceptions are logged.
        /// </summary>
        private string New(Item item)
        {
            var smartResponse = SmartApp.SageControllers.Item.Post(item);
            try
            {
                if (smartResponse.Status == HttpStatusCode.OK)
                {
                   var id = Newtonsoft.Json.Linq.JObject.FromObject(smartResponse.Data).SelectToken("ItemID").ToString();
                    if (smartResponse.Status == HttpStatusCode.OK)
                    {
                        CreatedEntities.Add(id);
                    }
                    return smartResponse.Status == HttpStatusCode.OK ? id : "0" ;
                }
                return "0";
            }
            catch(Exception ex)
            {
                SmartApp.Logger.Error(ex, ex.Message);
                return "0";
            }
        }

        public Item GetOrCreateItem(string itemID, string description, int supplierID, Item family, short taxableGroupID, short priceLineID, double itemPrice, int itemType = (int)Enums.ItemTypeEnum.Articles, bool createNonExistingItems = true)
        {
            var response = SmartApp.SageControllers.Item.Get(itemID);
            var item = response?.Status == HttpStatusCode.OK ? (Item)response.Data : null;
            // The new item carries only the ID, type, description, supplier and taxable group. An
            // empty description falls back to the ID, so "A1" with "" gets Description "A1".
            if (item == null && createNonExistingItems)
            {
                var m_newItem = new Item();
                m_newItem.ItemID = itemID;
                m_newItem.ItemType = itemType;
                m_newItem.Description = string.IsNullOrEmpty( description ) ? itemID : description;
                m_newItem.SupplierID = supplierID;
                m_newItem.TaxableGroupID = taxableGroupID;

                itemID = New(m_newItem);
            }
            // Runs whenever no item is loaded and the ID is not "0". After a create it reads the
            // item by the ID the API returned; with creation off it repeats the lookup of the
            // given ID. A failed create leaves "0", so null is returned.
            if (itemID != "0" && item == null) {
                response = SmartApp.SageControllers.Item.Get(itemID);
                item = response?.Status == HttpStatusCode.OK ? (Item)response.Data : null;
            }
            return item;
        }
    }
}
