using System;
using System.Collections.Generic;
using System.Linq;
using XDPeople.Extensions;
using XDPeople.Stock.Obj;
using XDPeople.Sales.Obj;
using XDPeople.Users.Obj;
using XDPeople.Utilities;
using XDPeople.Relations;
using XDPeople.Syncfusion.WinForms.DataGrid.Shared;
using XDPeople.UI;
using XDPeople.UI.IDataTables;

namespace VelvaTo.XD.Controllers
{
    public partial class RepositoriesMappingProfileController
    {
        public AutoMapper.MapperConfiguration Configuration { get; private set; }

        public RepositoriesMappingProfileController()
        {
            CreateMapping();
            // Runs after CreateMapping, so any map setup that reads _DbContext sees it unset. The
            // clone gives this controller its own connection separate from the shared current
            // database.
            _DbContext = XDPeople.Data.Db.CurrentDatabase.Clone();
        }


        /// <summary>
        /// Builds a new mapper from Configuration on every call, so Configuration must already be
        /// set.
        /// </summary>
        public IEnumerable<TDestination> MapListSafe<TSource, TDestination>(IEnumerable<TSource> list)
        {
            return VelvaTo.XD.Extensions.MapperSafeExtensions.MapListSafe<TSource, TDestination>(Configuration.CreateMapper(), list);
        }

        /// <summary>
        /// The records of an ERP list created or changed on or after <paramref name="sinceDate"/>
        /// (the change date the ERP keeps on each record, DtAlt), mapped to the API model.
        /// </summary>
        public List<TDestination> MapChanges<TSource, TDestination>(IEnumerable<TSource> list, Func<TSource, DateTime> changeDate, DateTime sinceDate)
        {
            return Configuration.CreateMapper().Map<List<TDestination>>(list.Where(record => changeDate(record) >= sinceDate).ToList());
        }
    }
}
