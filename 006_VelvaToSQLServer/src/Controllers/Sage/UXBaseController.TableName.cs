namespace VelvaTo.SQLServer.Controllers.Sage
{
    public partial class UXBaseController<T>
    {
        /// <summary>
        /// The entity type is generated from the table's columns and named after the table.
        /// </summary>
        private static string GetTableName()
        {
            return typeof(T).Name;
        }
    }
}
