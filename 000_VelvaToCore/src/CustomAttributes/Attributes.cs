using System;

namespace VelvaTo.Core.CustomAttributes
{
    /// <summary>
    /// Names the body type(s) a Web API action expects, for the Swagger document.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class BodySchemaAttribute : Attribute
    {
        public BodySchemaAttribute(params Type[] types)
        {
            Types = types;
        }

        public Type[] Types { get; }
        public bool IsArray { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }
    }
}
