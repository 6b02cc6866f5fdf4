/*
 * Generates, compiles and caches one reader-to-object mapper per concrete class implementing
 * IAutoSql. The static constructor scans the loaded assemblies for such classes and gathers the
 * assemblies their source will need. It emits a C# class per type through GenerateMapCodeFor,
 * compiles them all into one in-memory assembly and stores an instance of each in _Mappers.
 * Generated code calls back into GetMapper for members that are themselves IAutoSql, so nested
 * objects reuse the same cache.
 */
using System.Linq;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using TemplateObjet.API;

using System.Collections.Concurrent;

namespace RepGestionSQL.AutoSql
{
    public class MapperCollection
    {
        /// <summary>
        /// Keyed by the mapped type; assigned only at the end of the static constructor, once
        /// compilation has succeeded, and only read afterwards.
        /// </summary>
        static private ConcurrentDictionary<Type, object> _Mappers;

        /// <summary>
        /// Returns the compiled mapper for t, or null when the startup scan did not find t; callers
        /// cast the result to AutoSqlIMapper&lt;T&gt;, as the generated code does.
        /// </summary>
        static public object GetMapper(Type t)
        {
            if (_Mappers.TryGetValue(t, out var rc))
                return rc;

            return null;
        }

        /// <summary>
        /// Walks the base-type chain up to Object and the chain of declaring types, adding each
        /// assembly, so the compiler can resolve every type the generated source names.
        /// </summary>
        static void AddAssemblies(HashSet<Assembly> assemblies, Type type)
        {
            assemblies.Add(type.Assembly);
            if (type.BaseType != typeof(Object))
                AddAssemblies(assemblies, type.BaseType);

            if (type.DeclaringType != null)
                AddAssemblies(assemblies, type.DeclaringType);

        }



        /// <summary>
        /// Runs once, before the first use of the class; an exception here, such as a compilation
        /// failure, surfaces as a TypeInitializationException on this and every later access.
        /// </summary>
        static MapperCollection()
        {

            var typesToMap = new HashSet<Type>();


            var assemblies = new HashSet<Assembly>();
            // These four are referenced whatever the scan finds; the generated source uses
            // IDataReader and names AutoSqlIMapper and MapperCollection from this assembly.
            assemblies.Add(Assembly.GetAssembly(typeof(IDataReader)));
            assemblies.Add(Assembly.GetAssembly(typeof(RepCommon.ComportementReglement)));
            assemblies.Add(Assembly.GetAssembly(typeof(ExtDataReader)));
            assemblies.Add(Assembly.GetExecutingAssembly());

			// Only assemblies already loaded at this moment are scanned; IAutoSql classes in
			// assemblies loaded later get no mapper.
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // GetTypes can throw when types fail to load; the outer empty catch then skips
                    // the whole assembly, and the inner one skips a single type.
                    foreach (Type t in asm.GetTypes())
                    {
                        try
                        {
                            if (t.IsClass && !t.IsAbstract && HaveInterface(t, typeof(IAutoSql)))
                            {
                                typesToMap.Add(t);
                                AddAssemblies(assemblies, t);
                            }
                        }
						catch
						{
                        }
                    }

                }
				catch
				{
                }
            }


            // Preparation pour la compilation de la source
            var cpar = new CompilerParameters();
            cpar.GenerateExecutable = false;
            cpar.GenerateInMemory = true;
            cpar.CompilerOptions = "/optimize";

            // Ajoute les références
            foreach (Assembly asm in assemblies)
                cpar.ReferencedAssemblies.Add(asm.Location);


            var cp = CodeDomProvider.CreateProvider("csharp");

            // Génération des unités de compilation
            List<string> srcCode = new List<string>();
            foreach (Type t in typesToMap)
            {
                srcCode.Add(GenerateMapCodeFor(t));
            }

            // Compilation dans un assembly temporaire

            var compRes = cp.CompileAssemblyFromSource(cpar, srcCode.ToArray());

            // Errors also lists warnings, so any entry aborts; all entries are joined into one
            // message, each like "L12, CS0246, 'text;".
            if (compRes.Errors.Count > 0)
            {
                string MyErrors = "";
                foreach (CompilerError Err in compRes.Errors)
                {
                    MyErrors += "L" + Err.Line + ", " + Err.ErrorNumber + ", '" + Err.ErrorText + ";";
                }
                throw new Exception(MyErrors);
            }

            // Retrouve l'assembly de compilation
            Assembly asmComp = compRes.CompiledAssembly;


            _Mappers = new ConcurrentDictionary<Type, object>();
            // Instancie les classes qui sont maintenant compilée pour être prête à l'emploi
            foreach (Type t in typesToMap)
            {
                // The name must match the class that GenerateMapCodeFor wrote inside namespace
                // AutoSqlMappers.
                _Mappers[t] = asmComp.CreateInstance("AutoSqlMappers." + GetMapClassNameFor(t));
            }



        }

        /// <summary>
        /// Replaces "+" before "." so nested types stay distinct: "A.B.Outer+Inner" becomes
        /// "A_B_Outer__Inner".
        /// </summary>
        static string GetMapClassNameFor(Type typeToMap)
        {
            return typeToMap.FullName.Replace("+", "__").Replace(".", "_");
        }

        /// <summary>
        /// Builds a C# type name by recursing through declaring types and generic arguments and
        /// dropping the backtick arity suffix; Dictionary&lt;string,int&gt; gives
        /// "System.Collections.Generic.Dictionary&lt;System.String,System.Int32&gt;".
        /// </summary>
        static string GetCSTypeDeclare(Type type)
        {
            var rc = new StringBuilder();
            if (type.DeclaringType == null)
            {
                rc.Append(type.Namespace);
                rc.Append(".");
            }
            else
            {
                rc.Append(GetCSTypeDeclare(type.DeclaringType));
                rc.Append(".");
            }

            if (type.IsGenericType)
            {
                int i = type.Name.IndexOf('`');
                rc.Append(i > 0 ? type.Name.Remove(i) : type.Name);
                rc.Append("<");
                foreach (var tt in type.GenericTypeArguments)
                {
                    rc.Append(GetCSTypeDeclare(tt));
                    rc.Append(",");
                }
                rc.Remove(rc.Length - 1, 1);
                rc.Append(">");

            }
            else
                rc.Append(type.Name);

            return rc.ToString();
        }



        /// <summary>
        /// Emits one assignment line for a member. An IAutoSql member is created with new and
        /// filled by its own mapper, using the prefix propName + "__" built from the member name
        /// alone; any other member is read from the column prefix + propName.
        /// </summary>
        static string MapPropFunc(string propName, Type typeToRetrieve)
        {
            var rc = new StringBuilder();

            if (typeToRetrieve.GetInterfaces().Contains(typeof(IAutoSql)))
            {
                var typedclare = typeToRetrieve.FullName.Replace("+", ".");
                rc.Append("            "); rc.Append("obj."); rc.Append(propName); rc.Append(" = new "); rc.Append(typedclare); rc.AppendLine("();");
                rc.Append("            "); rc.Append(string.Format("(RepGestionSQL.AutoSql.MapperCollection.GetMapper(typeof({0})) as RepGestionSQL.AutoSql.AutoSqlIMapper<{0}>).Map(obj.", typedclare)); rc.Append(propName); rc.Append(", reader, \""); rc.Append(propName); rc.Append("__\");");
                return rc.ToString();

            }

            rc.Append("            "); rc.Append("obj."); rc.Append(propName); rc.Append(" = "); rc.Append(RetrieveDbReaderFunc(typeToRetrieve, "prefix + \"" + propName + "\"")); rc.Append(";");
            return rc.ToString();
        }


        /// <summary>
        /// Emits the expression that reads one column. List&lt;T&gt; becomes new
        /// List&lt;T&gt;((T[]) reader.GetValue(col)), so the column value must be a T array.
        /// Nullable&lt;T&gt; adds "Opt" before the type name; the listed types use their own Get
        /// method, and others use GetValue behind a cast inserted at the front. Example: int? gives
        /// reader.GetOptInt32(...), Guid gives (System.Guid) reader.GetValue(...).
        /// </summary>
        static string RetrieveDbReaderFunc(Type typeToRetrieve, string arg)
        {
            var rc = new StringBuilder();
            if (typeToRetrieve.IsGenericType && typeToRetrieve.GetGenericTypeDefinition() == typeof(List<>))
            {
                rc.Append("new ");
                rc.Append(GetCSTypeDeclare(typeToRetrieve));
                typeToRetrieve = typeToRetrieve.GetGenericArguments()[0];
                rc.Append("((");
                rc.Append(GetCSTypeDeclare(typeToRetrieve));
                rc.Append("[]) reader.GetValue(");
                rc.Append(arg);
                rc.Append("))");
                return rc.ToString();
            }

            rc.Append("reader.Get");

            if (typeToRetrieve.IsGenericType && typeToRetrieve.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                rc.Append("Opt");
                typeToRetrieve = typeToRetrieve.GetGenericArguments()[0];

            }

            switch (typeToRetrieve.FullName)
            {
                case "System.String":
                case "System.UInt16":
                case "System.UInt32":
                case "System.UInt64":
                case "System.Int8":
                case "System.Int16":
                case "System.Int32":
                case "System.Int64":
                case "System.UInt8":
                case "System.Decimal":
                case "System.Boolean":
                case "System.DateTime":
                    rc.Append(typeToRetrieve.Name); break;
                default: rc.Append("Value"); rc.Insert(0, "(" + GetCSTypeDeclare(typeToRetrieve) + ") "); break;
            }




            rc.Append("(");
            rc.Append(arg);
            rc.Append(")");
            return rc.ToString();
        }




        /// <summary>
        /// Exact comparison against every interface the type implements, inherited ones included.
        /// </summary>
        static bool HaveInterface(Type type, Type interfaceType)
        {
            foreach (Type t in type.GetInterfaces())
                if (t == interfaceType)
                    return true;
            return false;
        }
        /// <summary>
        /// Emits a class implementing AutoSqlIMapper&lt;T&gt; with two Map methods. The first
        /// creates the object with new, so the type needs a public parameterless constructor, and
        /// hands it to the second. The second assigns every public property and then every public
        /// field carrying AutoSqlAttribute, in reflection order.
        /// </summary>
        static string GenerateMapCodeFor(Type typeToMap)
        {
            var classname = GetMapClassNameFor(typeToMap);
            var typename = typeToMap.FullName.Replace("+", ".");

            var sb = new StringBuilder();
            sb.AppendLine("using System;");
            sb.AppendLine("using System.Collections.Generic;");
            sb.AppendLine("using System.Text;");
            sb.AppendLine("using System.Data;");
            sb.AppendLine("using TemplateObjet.API;");
            sb.AppendLine("namespace AutoSqlMappers {");
            sb.AppendFormat("    public class {0} : RepGestionSQL.AutoSql.AutoSqlIMapper<{1}>", classname, typename); sb.AppendLine("{");

            sb.AppendFormat("        public {0} Map(IDataReader reader, string prefix) ", typename); sb.AppendLine("        {");
            sb.AppendFormat("            var obj = new {0}();", typename); sb.AppendLine();
            sb.AppendLine("            Map(obj, reader, prefix);");
            sb.AppendLine("            return obj;");
            sb.AppendLine("        }");
            sb.AppendLine();

            sb.AppendFormat("        public void Map({0} obj, IDataReader reader, string prefix) ",typename); sb.AppendLine("        {");

            foreach (var prop in typeToMap.GetProperties())
            {

                if (prop.GetCustomAttribute<AutoSqlAttribute>() != null)
                {
                    sb.AppendLine(MapPropFunc(prop.Name, prop.PropertyType));
                }
            }
            foreach (var fld in typeToMap.GetFields())
            {

                if (fld.GetCustomAttribute<AutoSqlAttribute>() != null)
                {
                    sb.AppendLine(MapPropFunc(fld.Name, fld.FieldType));
                }
            }
            // PostFill is emitted last, so it sees every member already assigned.
            if (HaveInterface(typeToMap, typeof(IAutoSqlFillExt)))
            {
               sb.AppendLine("            obj.PostFill();");
            }


            sb.AppendLine("        }");   //fin de la méthode de mapping
            sb.AppendLine("    }");       // fin de la classe
            sb.AppendLine("}");       // fin du namespace
            return sb.ToString();
        }





    }
}
