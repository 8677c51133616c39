/*
 * Extends the Core controllers interface with the XD back-office controllers, one per entity, and
 * the controller lists behind the UXTables and UXViews endpoints. Web API controllers reach them
 * through SmartApp.SageControllers, as the Country routes do. Color and Size are the only members
 * with setters, so only those two can be replaced after construction. Every other member is
 * read-only through this interface.
 */
using System.Collections.Generic;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Interfaces;
using VelvaTo.XD.Controllers;
using VelvaTo.XD.Controllers.Sage;

namespace VelvaTo.XD.Interfaces
{
    /// <summary>
    /// The XD back-office controllers held by SageControllers.
    /// </summary>
    public interface ISageControllers : VelvaTo.Core.Interfaces.ISageControllers
    {
        CustomerController Customer { get; }
        CurrencyController Currency { get; }
        FamiliesController Family { get; }
        ItemController Item { get; }
        QueryController Query { get; }
        SupplierController Supplier { get; }
        WarehouseController Warehouse { get; }
        PaymentController Payment { get; }
        TaxableGroupController TaxableGroup { get; }
        TaxGroupController TaxGroup { get; }
        TaxTableController TaxTable { get; }
        ZoneController Zone { get; }
        SalesmanController Salesman { get; }
        UnitOfMeasureController UnitOfMeasure { get; }
        ItemTransactionController ItemTransaction { get; }
        RestartController Restart { get; }
        LocalityCodeController LocalityCode { get; }
        ProvinceCodeController ProvinceCode { get; }
        RepositoriesMappingProfileController RepositoriesMappingProfile { get; }
        List<IUXBaseController> UXTables { get; }
        List<IUXBaseController> UXViews { get; }
        UserController User { get; }
        ColorController Color { get; set; }
        SizeController Size { get; set; }
        CountryController Country { get; }
    }
}
