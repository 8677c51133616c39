namespace VelvaTo.Oracle.Controllers.Sage
{
    public partial class UXBaseController<T>
    {
        /// <summary>
        /// The entity type is generated from the table's (or view's) columns and named after it; a
        /// schema prefix ("SCHEMA.TABLE") becomes the type's namespace, so the full name is taken.
        /// </summary>
        private string GetEntityMetaName()
        {
            return typeof(T).FullName;
        }
    }
}
