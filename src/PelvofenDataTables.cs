/*
 * Supplies server-side paging, sorting and search helpers plus a hand-written JSON serializer.
 * NinjaGrid holds the request parameters and a result envelope. ExtensionMethods builds LINQ sort
 * and LIKE filters from property names given as text, either as expression trees for an IQueryable
 * provider or by reflection for in-memory sequences. NinjaSerializer walks an object graph by
 * reflection, writing public properties and then public fields as JSON, with numbers formatted
 * under en-US. A pipe-delimited string of type names travels down the recursion, so a type already
 * being written on the current path is cut off instead of looping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.SqlClient;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace IxdeFen
{
    public class NinjaGrid
    {
        /// <summary>
        /// Incoming paging request: page size and number, sort column and direction, and a
        /// free-text search term. The members only hold values; nothing here checks them.
        /// </summary>
        public class Request
        {
            public int pageSize { get; set; }
            public int pageNumber { get; set; }
            public string sortColumn { get; set; }
            public string sortOrder { get; set; }
            public string search { get; set; }
        }

        /// <summary>
        /// Response envelope carrying one page of items, the total count across pages, and an error
        /// flag with a code and a message.
        /// </summary>
        public class Result<T>
        {
            public int total { get; set; }
            public List<T> list { get; set; }
            public bool error { get; set; }
            public int errorCode { get; set; }
            public string message { get; set; }

            /// <summary>
            /// Resets the error fields so that a reused instance reports success.
            /// </summary>
            public void setSuccess()
            {
                error = false;
                errorCode = 0;
                message = null;
            }

            /// <summary>
            /// Marks failure; errorCode defaults to 500 when omitted.
            /// </summary>
            public void setError(string message, int errorCode = 500)
            {
                error = true;
                this.errorCode = errorCode;
                this.message = message;
            }
        }
    }


    #region Extensões para Ordenação no LINQ

    //Classe extendida para expor os métodos LocalOrderBy
    //para qualquer objeto implementando mas interfaces IQuayable
    //que são: LINQ pra SQL, Listas, arrays, etc
    public static class ExtensionMethods
    {
        //Generic Extension Method para IQuayable objects
        //source -> Objeto IQuerable gerado pela expression
        //propertName -> Propriedade a ser usado para ordenção
        //order -> Tipo de ordenação - "asc" crescente, "desc" para decrescente
        public static IQueryable<T> OrderBy<T>(
               this IQueryable<T> source, string propertyName, string order)
        {
            // "asc" in any case sorts ascending. Any other value, including null, sorts descending.
            string strMethod = string.Equals(order, "asc", StringComparison.OrdinalIgnoreCase) ? "OrderBy" : "OrderByDescending";
            var type = typeof(T);
            // A dotted path such as "Customer.Name" is split into segments. Each segment must be a
            // property name, matched case-sensitively on the type reached so far.
            var properties = propertyName.Split('.');
            // Only the first segment is looked up here; its PropertyType is the key type for a
            // single-segment path.
            var property = type.GetProperty(properties.First());

            //Cria uma expression para acessar propriedade que sera usada 
            //para ordeanção. Exemplo: "x => x.FirstName"
            var param = Expression.Parameter(type, "p");
            // Starting from the parameter p, each segment wraps the previous expression, so
            // "Customer.Name" becomes p.Customer.Name.
            var propertyAccess = properties.Aggregate<string, Expression>(param, (parent, path) =>
             { return Expression.Property(parent, path); });

            //Definir o tipo de objeto e propridade de ordenação
            var orderByType = property.PropertyType;
            if (properties.Length > 1)
            {
                // For a nested path, the key type is the type of the last property on the path.
                orderByType = propertyAccess.Type;
            }

            // Builds a lambda from T to the key type. Queryable's sort method is then called with
            // the generic arguments T and key type, and the lambda is quoted because Queryable
            // takes it as an expression tree. CreateQuery hands the new call to the same provider,
            // so the sort is translated along with the rest of the query.
            var orderByExpress = Expression.Lambda(propertyAccess, param);

            //Criando o método de ordenação
            //Sample: OrderBy(p=>p.First,Name);
            MethodCallExpression resultCallExpr = Expression.Call(
                typeof(Queryable),
                strMethod,
                new Type[] { type, orderByType },
                source.Expression, Expression.Quote(orderByExpress));

            //Criando objeto orderBy usando o método crindado
            return source.Provider.CreateQuery<T>(resultCallExpr);
        }

        //Filtra os resultados com LIKE pela palavra-chave na propriedade informada
        public static IQueryable<T> Like<T>(this IQueryable<T> source, string propertyName, string keyword)
        {
            // Builds the predicate p => SqlMethods.Like(p.Path, "%keyword%") and applies it with
            // Where, giving a contains match. The property path follows the same dotted rules as
            // OrderBy.
            Type type = typeof(T);
            //Expressão para acessando a propriedade de pessquisa, por exemplo(p => p.Name):
            var properties = propertyName.Split('.');
            var property = type.GetProperty(properties.First());
            var param = Expression.Parameter(type, "p");
            Expression propertyAccess = properties.Aggregate<string, Expression>(param, (parent, path) =>
            { return Expression.Property(parent, path); });
            //Cria a expressão de pesquisa.:
            ConstantExpression constantExpression = Expression.Constant("%" + keyword + "%");

            // Looks up the two-string Like overload of LINQ to SQL's SqlMethods; the call has
            // meaning only when the provider translates it to SQL LIKE.
            MethodInfo likeMethod = typeof(SqlMethods).GetMethod("Like", new Type[] { typeof(string), typeof(string) });
            // The keyword is placed between the % signs unchanged, so any % or _ inside it acts as
            // a LIKE wildcard too.
            Expression<Func<T, bool>> lambda = Expression.Lambda<Func<T, bool>>(Expression.Call(null, likeMethod,
                                                                                 propertyAccess,
                                                                                 constantExpression), param);
            return source.Where(lambda);
        }

        //Usado para listas contendo valores no próprio objeto
        //Podem ser usados listas simples e array
        public static IEnumerable<T> OrderBy<T>(
            this IEnumerable<T> entities, string propertyName, string order)
        {
            // An empty sequence, or no property name, returns the input unchanged.
            if (!entities.Any() || string.IsNullOrEmpty(propertyName))
            {
                return entities;
            }
            // The property is found on the runtime type of the first item, ignoring case, so
            // "name" matches Name. All items are then read through this one PropertyInfo.
            var propertyInfo = entities.First().GetType()
                .GetProperty(propertyName,
                BindingFlags.IgnoreCase |
                BindingFlags.Public | BindingFlags.Instance);

            // Only "asc", in any case, sorts ascending; any other value sorts descending.
            if (order.ToLower() == "asc")
            {
                // Keys are the boxed property values, compared by the default comparer.
                return entities.OrderBy(e => propertyInfo.GetValue(e, null));
            }
            else
            {
                return entities.OrderByDescending(e => propertyInfo.GetValue(e, null));
            }
        }
    }
    #endregion


    #region LINQ PARA DATATABLES
    public static class NinjaSerializer
    {
        public static string Serialize(object model)
        {
            // The culture is swapped for the whole serialization because StringValue uses
            // ToString, so numbers come out with a dot, e.g. 1.5 rather than 1,5 under pt-BR.
            var ci = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            string output = "";
            try
            {
                output = SerializeObject(model, "");
            }
            finally
            {
                // The finally block restores the caller's culture even when serialization throws.
                Thread.CurrentThread.CurrentCulture = ci;
            }
            return output;
        }

        public static T Deserialize<T>(string json)
        {
            // A null string gives default(T), i.e. null for reference types and zero for numbers.
            if (json == null)
            {
                return default(T);
            }
            Type type = typeof(T);
            var serializer = new JavaScriptSerializer();
            return (T)serializer.Deserialize(json, type);

        }

        /// <summary>
        /// Values of these types are written in quotes. Boxed nullable values report their
        /// underlying type, so the nullable entries match only where a declared property or field
        /// type is compared.
        /// </summary>
        private static List<Type> _quotedTypes = new List<Type>() {
                                    typeof(string),
                                    typeof(char), typeof(char?),
                                    typeof(DateTime), typeof(DateTime?),
                                    typeof(Guid), typeof(Guid?),
                                    typeof(TimeSpan),                                    
                                };

        /// <summary>
        /// Values of these types are written bare, without quotes, through StringValue.
        /// </summary>
        private static List<Type> _normalTypes = new List<Type>() {
                                // numeros
                                    typeof(int), typeof(int?),
                                    typeof(short), typeof(short?),
                                    typeof(long), typeof(long?),
                                    typeof(double), typeof(double?),
                                    typeof(decimal), typeof(decimal?),
                                    typeof(float), typeof(float?),
                                    typeof(bool), typeof(bool?),
                                    typeof(byte), typeof(byte?)
                                };

        /// <summary>
        /// listaTipoHierarquia is a string passed by value, so each branch of the recursion sees
        /// only the type names of its own ancestors. Siblings of the same type are therefore still
        /// written.
        /// </summary>
        private static string SerializeObject(object model, string listaTipoHierarquia)
        {
            Type type = model.GetType();
            List<string> output = new List<string>();

            if (model != null)
            {
                // A top-level primitive, string or DateTime is written directly: string, char and
                // DateTime in quotes, the rest bare. E.g. 5 gives 5, and "a" gives "a" wrapped in
                // quotes.
                if (model.GetType().IsPrimitive ||
                    model.GetType() == typeof(string) ||
                    model.GetType() == typeof(DateTime))
                {
                    if (_quotedTypes.IndexOf(model.GetType()) >= 0 || model.GetType().IsEnum)
                    {
                        return ("\"" + StringValue(model) + "\"");
                    }
                    return StringValue(model);
                }
            }

            // A type already being written higher up this path gives null, so objects that refer
            // back to each other end there.
            if (listaTipoHierarquia.Contains("|" + type.FullName + "|"))
                return null;
            // Serializing a Person adds "|Ns.Person|". If Person.Friend is also a Person, the
            // nested call finds that name on the path and returns null.
            listaTipoHierarquia += "|" + type.FullName + "|";

            // The model itself is a list: an array, or a generic type whose generic definition
            // implements IEnumerable, such as List<T>.
            if (type.IsArray || (type.IsGenericType &&
                   typeof(IEnumerable).IsAssignableFrom(type.GetGenericTypeDefinition())))
            {
                List<string> objColJson = new List<string>();
                ArrayList normalTypes = new ArrayList();
                // nulos counts null items. Each null is added to both lists, so it keeps its place
                // whichever list is written.
                int nulos = 0;
                if (model is IEnumerable)
                {
                    foreach (object value in model as IEnumerable)
                    {
                        // não confundir com string pq string tbm foi implementado como cod primitivo
                        // então para deixar ele no else
                        if (value != null && !value.GetType().IsPrimitive && value.GetType() != typeof(string) && _normalTypes.IndexOf(value.GetType()) == -1 && _quotedTypes.IndexOf(value.GetType()) == -1 && !value.GetType().IsEnum)
                        {
                            // Objects are serialized recursively. A null result, from a type
                            // already on the path, drops the item from the list.
                            var child = SerializeObject(value, listaTipoHierarquia);
                            if (child != null)
                            {
                                objColJson.Add(child);
                            }
                        }
                        else
                        {
                            if (value == null || _quotedTypes.IndexOf(value.GetType()) >= 0 || value.GetType().IsEnum)
                            {
                                if (value != null)
                                {
                                    normalTypes.Add("\"" + StringValue(value) + "\"");
                                }
                                else
                                {
                                    normalTypes.Add(StringValue(value));
                                    objColJson.Add(StringValue(value));
                                    nulos++;
                                }
                            }
                            else
                            {
                                // Unquoted values are written through StringValue, which
                                // Serialize runs under en-US.
                                normalTypes.Add(StringValue(value));
                            }
                        }
                    }
                }

                // Items are written only when the list holds only objects or only simple values,
                // nulls aside, which keep their place in either. In any other case the result is
                // "[]".
                if (objColJson.Count == nulos && normalTypes.Count > 0)
                {
                    // Trace: [1, null, 2] gives normalTypes "1","null","2", objColJson "null" and
                    // nulos 1, so this branch writes [1,null,2]. A list of only nulls also lands
                    // here.
                    return ("[" + string.Join(",", normalTypes.ToArray()) + "]");
                }
                else if (objColJson.Count > 0 && normalTypes.Count == nulos)
                {
                    // Trace: [a, null], where a is an object, gives objColJson with a's JSON plus
                    // "null", normalTypes "null" and nulos 1, so this branch writes [{...},null].
                    return ("[" + string.Join(",", objColJson.ToArray()) + "]");
                }
                return "[]";
            }

            // Not a list: the model is written as a JSON object, public instance properties first
            // and then public instance fields, joined by commas.
            PropertyInfo[] properties = model.GetType().GetProperties();
            {
                FieldInfo[] fields = model.GetType().GetFields();
                foreach (var property in properties)
                {
                    // Indexers are skipped, since they cannot be read without arguments.
                    if (property.GetIndexParameters().Length > 0)
                        continue;
                    // Member names are written as they are, without escaping.
                    var propName = "\"" + property.Name + "\"";
                    var propType = property.PropertyType;

                    // É lista
                    if (propType.IsArray || (propType.IsGenericType &&
                             typeof(IEnumerable).IsAssignableFrom(propType.GetGenericTypeDefinition())))
                    {
                        List<string> objColJson = new List<string>();
                        ArrayList normalTypes = new ArrayList();
                        int nulos = 0;
                        var propValue = property.GetValue(model, null);
                        if (propValue is IEnumerable)
                        {
                            // In the top-level list branch, items are sorted into objects and
                            // simple values by the same rules as here.
                            foreach (object value in propValue as IEnumerable)
                            {
                                // In every list, values of _normalTypes and _quotedTypes, such as
                                // decimal or Guid, and enums are written as simple values rather
                                // than recursed.
                                if (value != null && !value.GetType().IsPrimitive && value.GetType() != typeof(string) && _normalTypes.IndexOf(value.GetType()) == -1 && _quotedTypes.IndexOf(value.GetType()) == -1 && !value.GetType().IsEnum)
                                {
                                    var child = SerializeObject(value, listaTipoHierarquia);
                                    if (child != null)
                                    {
                                        objColJson.Add(child);
                                    }
                                }
                                else
                                {
                                    if (value == null || _quotedTypes.IndexOf(value.GetType()) >= 0 || value.GetType().IsEnum)
                                    {
                                        if (value != null)
                                        {
                                            normalTypes.Add("\"" + StringValue(value) + "\"");
                                        }
                                        else
                                        {
                                            normalTypes.Add(StringValue(value));
                                            objColJson.Add(StringValue(value));
                                            nulos++;
                                        }
                                    }
                                    else
                                    {
                                        normalTypes.Add(StringValue(value));
                                    }
                                }
                            }
                        }

                        // Unlike a top-level list, a property list with nothing to write is left
                        // out of the object entirely. That happens when the list is null or empty,
                        // or when it mixes objects with simple values.
                        if (objColJson.Count == nulos && normalTypes.Count > 0)
                        {
                            output.Add(propName + ":" + "[" + string.Join(",", normalTypes.ToArray()) + "]");
                        }
                        else if (objColJson.Count > 0 && normalTypes.Count == nulos)
                        {
                            output.Add(propName + ":" + "[" + string.Join(",", objColJson.ToArray()) + "]");
                        }
                    }
                    else // é valor simples
                    {
                        var val = property.GetValue(model, null);
                        if (val == null)
                        {
                            output.Add(propName + ":null");
                            continue;
                        }
                        // é string, char, DateTime ou Enum, vai quotes
                        if (_quotedTypes.IndexOf(propType) >= 0 || val.GetType().IsEnum)
                        {
                            if (val != null)
                            {
                                // Quoted when the declared type is in _quotedTypes or the runtime
                                // value is an enum, so an enum is written as its name in quotes.
                                output.Add(propName + ":\"" + StringValue(val) + "\"");
                            }
                            else
                            {
                                output.Add(propName + ":" + StringValue(val));
                            }
                        }
                        else if (_normalTypes.IndexOf(propType) >= 0) // tipos normais: int, decimal ...
                        {
                            // Declared numeric and bool types are written bare, e.g. a decimal 1.5
                            // as 1.5 under the en-US culture.
                            output.Add(propName + ":" + StringValue(val));
                        }
                        else if (!propType.IsPrimitive && propType != null && val != null)
                        {
                            // Any other non-primitive declared type, including object, is
                            // serialized recursively; a cycle that is cut off becomes null.
                            var child = SerializeObject(val, listaTipoHierarquia);
                            if (child != null)
                            {
                                output.Add(propName + ":" + child);
                            }
                            else
                            {
                                output.Add(propName + ":null");
                            }
                        }
                        else
                        {
                            output.Add(propName + ":" + StringValue(val));
                        }
                    }
                }

                // Fields follow the same rules as properties, apart from the recursion test below.
                foreach (var field in fields)
                {
                    var propName = "\"" + field.Name + "\"";
                    var propType = field.FieldType;

                    // É lista
                    if (propType.IsArray || (propType.IsGenericType &&
                             typeof(IEnumerable).IsAssignableFrom(propType.GetGenericTypeDefinition())))
                    {
                        List<string> objColJson = new List<string>();
                        ArrayList normalTypes = new ArrayList();
                        int nulos = 0;
                        if (field.GetValue(model) is IEnumerable)
                        {
                            foreach (object value in field.GetValue(model) as IEnumerable)
                            {
                                if (value != null && !value.GetType().IsPrimitive && value.GetType() != typeof(string) && _normalTypes.IndexOf(value.GetType()) == -1 && _quotedTypes.IndexOf(value.GetType()) == -1 && !value.GetType().IsEnum)
                                {
                                    var child = SerializeObject(value, listaTipoHierarquia);
                                    if (child != null)
                                    {
                                        objColJson.Add(child);
                                    }
                                }
                                else
                                {
                                    if (value == null || _quotedTypes.IndexOf(value.GetType()) >= 0 || value.GetType().IsEnum)
                                    {
                                        if (value != null)
                                        {
                                            normalTypes.Add("\"" + StringValue(value) + "\"");
                                        }
                                        else
                                        {
                                            normalTypes.Add(StringValue(value));
                                            objColJson.Add(StringValue(value));
                                            nulos++;
                                        }
                                    }
                                    else
                                    {
                                        normalTypes.Add(StringValue(value));
                                    }
                                }
                            }
                        }

                        if (objColJson.Count == nulos && normalTypes.Count > 0)
                        {
                            output.Add(propName + ":" + "[" + string.Join(",", normalTypes.ToArray()) + "]");
                        }
                        else if (objColJson.Count > 0 && normalTypes.Count == nulos)
                        {
                            output.Add(propName + ":" + "[" + string.Join(",", objColJson.ToArray()) + "]");
                        }
                    }
                    else // é valor simples
                    {
                        var val = field.GetValue(model);
                        if (val == null)
                        {
                            output.Add(propName + ":null");
                            continue;
                        }
                        // é string, char, DateTime ou Enum, vai quotes
                        if (_quotedTypes.IndexOf(propType) >= 0 || val.GetType().IsEnum)
                        {
                            if (val != null)
                            {
                                output.Add(propName + ":\"" + StringValue(val) + "\"");
                            }
                            else
                            {
                                output.Add(propName + ":" + StringValue(val));
                            }
                        }
                        else if (_normalTypes.IndexOf(propType) >= 0) // tipos normais: int, decimal ...
                        {
                            output.Add(propName + ":" + StringValue(val));
                        }
                        else if (!propType.IsPrimitive && propType.BaseType == typeof(object) && val != null)
                        {
                            // Fields recurse only when the declared type's base type is object.
                            // Other field types, such as structs or classes derived from another
                            // class, fall to the last branch and are written bare through
                            // StringValue, i.e. as their trimmed ToString text.
                            var child = SerializeObject(val, listaTipoHierarquia);
                            if (child != null)
                            {
                                output.Add(propName + ":" + child);
                            }
                            else
                            {
                                output.Add(propName + ":null");
                            }
                        }
                        else
                        {
                            output.Add(propName + ":" + StringValue(val));
                        }
                    }
                }

                // Properties and fields are joined in the order reflection returned them.
                return "{" + string.Join(",", output.ToArray()) + "}";
            }
        }

        /// <summary>
        /// Returns the static type T rather than the runtime type: for an int? variable holding 3
        /// it gives Nullable&lt;int&gt;, where GetType on the boxed value would give int.
        /// </summary>
        public static Type GetNullableType<T>(this T obj)
        {
            return typeof(T);
        }




        private static string StringValue(object vl)
        {
            // Null becomes the JSON literal null.
            if (vl == null)
                return "null";

            Type propType = vl.GetType();
            string val = vl.ToString();

            if (propType == typeof(DateTime) || propType == typeof(DateTime?))
            {
                DateTime a = (DateTime)vl;
                // A DateTime is written with no time zone and no fraction of a second:
                // year-month-day, a T, then hours-minutes-seconds.
                val = a.ToString("yyyy-MM-ddTHH:mm:ss");
            }
            else if (propType == typeof(bool) || propType == typeof(bool?))
            {
                // Written in lowercase because bool.ToString gives "True" and "False".
                if ((bool)vl == false)
                    val = "false";
                else
                    val = "true";
            }
            else if (string.IsNullOrEmpty(val) == false)
            {
                // Text is trimmed, then backslashes, control characters and double quotes are
                // escaped: a "b" becomes a \"b\", and a line break \u000a.
                val = val.Trim();
                val = Regex.Replace(val.Replace("\\", "\\\\"), @"[\u0000-\u001f]", m => string.Format("\\u{0:x4}", (int)m.Value[0]));
                // Double quotes are escaped after the backslash step, so the backslash added in
                // front of each one stays single.
                val = val.Replace("'", "'")
                         .Replace("\"", "\\\"");
            }

            return val;
        }
    }
    #endregion
}
