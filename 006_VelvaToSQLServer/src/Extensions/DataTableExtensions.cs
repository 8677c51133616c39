/*
 * Builds a new runtime class from a DataTable's schema, so rows can be mapped onto objects whose
 * shape is only known once the table is loaded. Each call defines a fresh run-only dynamic
 * assembly and module, adds one private backing field and one public read/write property per
 * column, then materialises the type.
 */
using System;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;

namespace VelvaTo.SQLServer.Extensions;

public static class DataTableExtensions {
    public static Type CreateTypeFromDataTable(this DataTable dataTable, string className) {
        var assemblyName = new AssemblyName("TemporaryAssembly");
        var tb = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run)
            .DefineDynamicModule("MainModule")
            .DefineType(className, TypeAttributes.Public);
        
        foreach (DataColumn column in dataTable.Columns) {
            var columnName = column.ColumnName;
            var columnType = column.DataType;

            // The field takes the column name with a leading underscore, e.g. column Price of type
            // decimal gives a decimal field _Price, leaving the bare name free for the property.
            var field = tb.DefineField("_" + columnName, columnType, FieldAttributes.Private);

            var property = tb.DefineProperty(
                columnName,
                System.Reflection.PropertyAttributes.HasDefault,
                columnType,
                null
            );

            var getter = tb.DefineMethod(
                "get_" + columnName,
                MethodAttributes.Public | 
                MethodAttributes.HideBySig | 
                MethodAttributes.SpecialName,
                columnType,
                Type.EmptyTypes);
                
            // The getter loads this, reads the backing field and returns its value.
            var getterIl = getter.GetILGenerator();
            getterIl.Emit(OpCodes.Ldarg_0);
            getterIl.Emit(OpCodes.Ldfld, field);
            getterIl.Emit(OpCodes.Ret);

            var setter = tb.DefineMethod(
                "set_" + columnName,
                MethodAttributes.Public | 
                MethodAttributes.HideBySig | 
                MethodAttributes.SpecialName,
                null,
                new[] { columnType }
            );
                
            // The setter loads this and the incoming value (argument 1) and stores it in the
            // backing field; the get_/set_ names plus SpecialName let reflection and binders treat
            // these methods as the property's accessors.
            var setterIl = setter.GetILGenerator();
            setterIl.Emit(OpCodes.Ldarg_0);
            setterIl.Emit(OpCodes.Ldarg_1);
            setterIl.Emit(OpCodes.Stfld, field);
            setterIl.Emit(OpCodes.Ret);

            property.SetGetMethod(getter);
            property.SetSetMethod(setter);
        }

        // CreateType completes the builder; the returned Type can be instantiated, but no more
        // members can be added to it.
        return tb.CreateType();
    }
}
