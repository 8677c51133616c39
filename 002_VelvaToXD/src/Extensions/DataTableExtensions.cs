using System;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;

namespace VelvaTo.XD.Extensions
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Each call defines a new dynamic assembly, so repeated calls with the same className do
        /// not collide, but every call makes a new, distinct type. Column names must be valid,
        /// unique member names.
        /// </summary>
        public static Type CreateTypeFromDataTable(this DataTable dataTable, string className)
        {
            var assemblyName = new AssemblyName("DataTableExtensions");
            var assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            var moduleBuilder = assemblyBuilder.DefineDynamicModule("DynamicModule");

            // Defina o tipo dinamicamente
            var typeBuilder = moduleBuilder.DefineType(className, TypeAttributes.Public);

            // Criar propriedades para cada coluna da tabela
            foreach (DataColumn column in dataTable.Columns)
            {
                var name = column.ColumnName;
                Type type = column.DataType;

                // Create a private field to back a property
                FieldBuilder field = typeBuilder.DefineField("_" + name,
                    type,
                    FieldAttributes.Private);

                // Create the property
                PropertyBuilder property = typeBuilder.DefineProperty(name,
                    System.Reflection.PropertyAttributes.HasDefault,
                    type,
                    null);

                // Define the "get" accessor method
                MethodBuilder currGetPropMthdBldr = typeBuilder.DefineMethod("get_" + name,
                    MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
                    type,
                    Type.EmptyTypes);

                ILGenerator currGetIL = currGetPropMthdBldr.GetILGenerator();
                // Loads this and reads the backing field.
                currGetIL.Emit(OpCodes.Ldarg_0);
                currGetIL.Emit(OpCodes.Ldfld, field);
                currGetIL.Emit(OpCodes.Ret);

                // Define the "set" accessor method
                MethodBuilder currSetPropMthdBldr = typeBuilder.DefineMethod("set_" + name,
                    MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
                    null,
                    new[] { type });

                ILGenerator currSetIL = currSetPropMthdBldr.GetILGenerator();
                // Loads this and the value argument, then stores the value into the field.
                currSetIL.Emit(OpCodes.Ldarg_0);
                currSetIL.Emit(OpCodes.Ldarg_1);
                currSetIL.Emit(OpCodes.Stfld, field);
                currSetIL.Emit(OpCodes.Ret);

                // Last, we must map the two methods created above to our PropertyBuilder to
                // their corresponding behaviors, "get" and "set" respectively.
                property.SetGetMethod(currGetPropMthdBldr);
                property.SetSetMethod(currSetPropMthdBldr);
            }

            // The type cannot be changed after CreateType; the assembly is Run-only, so it is
            // never saved to disk.
            return typeBuilder.CreateType();
        }
    }
}
