/*
 * Creates one controller per Sage entity, all sharing the same smartApp, and then turns database
 * objects whose names start with "ux" into generic UX controllers. The constructor builds the
 * fixed controllers first, then runs two schema queries through the static
 * QueryController.DynamicSqlQueryV2: one for tables and one for views. For each name found,
 * AddUXTables reads one row to get the column layout, passes it to CreateTypeFromDataTable to
 * build a runtime Type, and calls AddController<T> through reflection with that Type. Errors
 * during discovery are logged and not rethrown, so the object is still built, possibly with empty
 * UXTables or UXViews.
 */
using VelvaTo.Core.Cache;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Controllers.Sage;
using VelvaTo.XD.Extensions;
using VelvaTo.XD.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;

namespace VelvaTo.XD.Controllers
{
    public class SageControllers : VelvaTo.XD.Interfaces.ISageControllers, VelvaTo.Core.Interfaces.ISageControllers
    {
        /// <summary>
        /// Kept so AddUXTables can pass the same app instance to every UX controller it creates.
        /// </summary>
        private VelvaTo.XD.Interfaces.ISmartApp SmartApp;
        public CustomerController Customer { get; }
        public CurrencyController Currency { get; }
        public FamiliesController Family { get; }
        public ItemController Item { get; }
        public QueryController Query { get; }
        public SupplierController Supplier { get; }
        public WarehouseController Warehouse { get; }
        public PaymentController Payment { get; }
        public TaxableGroupController TaxableGroup { get; }
        public TaxGroupController TaxGroup { get; }
        public TaxTableController TaxTable { get; }
        public ZoneController Zone { get; }
        public SalesmanController Salesman { get; }
        public UnitOfMeasureController UnitOfMeasure { get; }
        public ItemTransactionController ItemTransaction { get; }
        public RestartController Restart { get; }
        public LocalityCodeController LocalityCode { get; }
        public ProvinceCodeController ProvinceCode { get; }
        public RepositoriesMappingProfileController RepositoriesMappingProfile { get; }
        /// <summary>
        /// Filled once by the constructor through AddUXTables. UXTables holds tables and UXViews
        /// holds views.
        /// </summary>
        public List<IUXBaseController> UXTables { get; } = new List<IUXBaseController>();
        public List<IUXBaseController> UXViews { get; } = new List<IUXBaseController>();

        public UserController User { get; }
        public CountryController CountryController { get; }
        public CurrencyController CurrencyController { get; }
        public FamiliesController FamilyController { get; }
        public CustomerController CustomerController { get; }
        public UnitOfMeasureController UnitOfMeasureController { get; }
        public ColorController Color { get; set; }
        public SizeController Size { get; set; }
        public CountryController Country { get; }

        public SageControllers(VelvaTo.XD.Interfaces.ISmartApp smartApp)
        {
            SmartApp = smartApp;

            Restart = new RestartController(SmartApp);
            Query = new QueryController(SmartApp);
            Currency = new CurrencyController(SmartApp);
            UnitOfMeasure = new UnitOfMeasureController(SmartApp);
            Supplier = new SupplierController(SmartApp);
            Warehouse = new WarehouseController(SmartApp);
            Customer = new CustomerController(SmartApp);
            Salesman = new SalesmanController(SmartApp);
            Payment = new PaymentController(SmartApp);
            Item = new ItemController(SmartApp);
            Family = new FamiliesController(SmartApp);
            TaxTable = new TaxTableController(SmartApp);
            TaxableGroup = new TaxableGroupController(SmartApp);
            TaxGroup = new TaxGroupController(SmartApp);
            ItemTransaction = new ItemTransactionController(SmartApp);
            LocalityCode = new LocalityCodeController(SmartApp);
            ProvinceCode = new ProvinceCodeController(SmartApp);
            Zone = new ZoneController(SmartApp);
            Country = new CountryController(SmartApp);
            Color = new ColorController(SmartApp);
            Size = new SizeController(SmartApp);
            User = new UserController();

            // A table qualifies when its name starts with "ux" in any letter case, it has a
            // primary key, some key constraint in the current schema has "id" as its first column,
            // and it belongs to the schema returned by DATABASE().
            AddUXTables("SELECT DISTINCT t.TABLE_NAME FROM INFORMATION_SCHEMA.TABLES t " +
                "JOIN (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE CONSTRAINT_TYPE = 'PRIMARY KEY') pk ON t.TABLE_NAME = pk.TABLE_NAME " +
                "JOIN (SELECT TABLE_NAME, COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE ORDINAL_POSITION = 1) kc ON t.TABLE_NAME = kc.TABLE_NAME " +
                "WHERE lower(t.TABLE_NAME) LIKE 'ux%' AND lower(kc.COLUMN_NAME) = 'id' and t.TABLE_SCHEMA = DATABASE() order by t.TABLE_NAME", UXTables);

            // Views have no key, so this query only filters on the "ux" name prefix and the
            // current schema.
            AddUXTables("SELECT DISTINCT v.TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS v WHERE v.TABLE_SCHEMA = DATABASE() and lower(v.TABLE_NAME) LIKE 'ux%' ORDER BY v.TABLE_NAME", UXViews);

            // Built without SmartApp, like User.
            RepositoriesMappingProfile = new RepositoriesMappingProfileController();
        }

        /// <summary>
        /// Every Type is built before any controller is registered. A failure while reading
        /// metadata therefore adds nothing for that query. A failure in the registration loop keeps
        /// the entries already added.
        /// </summary>
        private void AddUXTables(string queryToSearch, List<IUXBaseController> uXList)
        {
            List<Type> controllerTypes = new();

            try
            {
                using DataTable dt = QueryController.DynamicSqlQueryV2(queryToSearch);

                dt.Rows.Cast<DataRow>().ToList().ForEach(row =>
                {
                    string tableName = row[0].ToString();
                    using DataTable metadata = QueryController.DynamicSqlQueryV2("SELECT * FROM `" + tableName.Replace("`", "``") + "` LIMIT 1");
                    controllerTypes.Add(metadata.CreateTypeFromDataTable(tableName));
                });

                foreach (var type in controllerTypes)
                {
                    // GetMethod with only a name finds public methods only, so AddController must
                    // stay public or this call returns null. MakeGenericMethod throws if the built
                    // type breaks the class/new() constraint. Both failures end in the catch
                    // below.
                    var method = typeof(SageControllers).GetMethod(nameof(AddController)).MakeGenericMethod(type);
                    method.Invoke(this, new object[] { SmartApp, type, uXList });
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex);
            }
        }

        /// <summary>
        /// T and type are the same runtime type. The generic argument fixes the controller's type,
        /// and the Type value is passed on to the controller as well.
        /// </summary>
        public void AddController<T>(VelvaTo.Core.Interfaces.ISmartApp smartApp, Type type, List<IUXBaseController> uXList) where T : class, new()
        {
            uXList.Add(new UXBaseController<T>(smartApp, type));
        }
    }
}
