// Stand-in for the SQLiteNetExtensions.Async package, which is not served here: only the five
// extension methods that the core's SQLiteDataService calls. They do the child-row work over
// sqlite-net, led by the [OneToMany] lists and the children's [ForeignKey] columns, each call in one
// transaction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class AsyncExtensions
    {
        /// <summary>
        /// Inserts the element, then the rows of each of its [OneToMany] lists with their foreign
        /// key set to the element's primary key. With recursive the children's own lists follow.
        /// </summary>
        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection connection, object element, bool recursive = false)
        {
            return connection.RunInTransactionAsync(c => InsertWithChildren(c, element, recursive));
        }

        /// <summary>
        /// InsertWithChildrenAsync for every element, all in one transaction.
        /// </summary>
        public static Task InsertAllWithChildrenAsync(this SQLiteAsyncConnection connection, IEnumerable elements, bool recursive = false)
        {
            return connection.RunInTransactionAsync(c =>
            {
                foreach (object element in elements)
                {
                    InsertWithChildren(c, element, recursive);
                }
            });
        }

        /// <summary>
        /// Reads the row with this primary key (throws when there is none) and fills its
        /// [OneToMany] lists.
        /// </summary>
        public static async Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection connection, object pk, bool recursive = false) where T : new()
        {
            T element = default(T);
            await connection.RunInTransactionAsync(c =>
            {
                element = c.Get<T>(pk);
                GetChildren(c, element, recursive);
            });
            return element;
        }

        /// <summary>
        /// Fills the [OneToMany] lists of an element already read: each list gets the child rows
        /// whose foreign key holds the element's primary key, in primary key order.
        /// </summary>
        public static Task GetChildrenAsync<T>(this SQLiteAsyncConnection connection, T element, bool recursive = false)
        {
            return connection.RunInTransactionAsync(c => GetChildren(c, element, recursive));
        }

        /// <summary>
        /// Deletes the element by its primary key. With recursive, the stored child rows of its
        /// [OneToMany] lists (and theirs) are deleted first, whether or not the lists are loaded.
        /// </summary>
        public static Task DeleteAsync(this SQLiteAsyncConnection connection, object element, bool recursive)
        {
            return connection.RunInTransactionAsync(c => Delete(c, element, recursive));
        }

        private static void InsertWithChildren(SQLiteConnection c, object element, bool recursive)
        {
            c.Insert(element);
            InsertChildren(c, element, recursive);
        }

        private static void InsertChildren(SQLiteConnection c, object element, bool recursive)
        {
            foreach (Relation relation in Relations(c, element.GetType()))
            {
                IEnumerable children = relation.List.GetValue(element) as IEnumerable;
                if (children == null)
                {
                    continue;
                }

                object key = relation.ParentKey.GetValue(element);
                foreach (object child in children)
                {
                    relation.ForeignKey.SetValue(child, key);
                    c.Insert(child);
                    if (recursive)
                    {
                        InsertChildren(c, child, recursive);
                    }
                }
            }
        }

        private static void GetChildren(SQLiteConnection c, object element, bool recursive)
        {
            foreach (Relation relation in Relations(c, element.GetType()))
            {
                List<object> rows = ChildRows(c, relation, relation.ParentKey.GetValue(element));

                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(relation.ChildMapping.MappedType));
                foreach (object child in rows)
                {
                    list.Add(child);
                    if (recursive)
                    {
                        GetChildren(c, child, recursive);
                    }
                }
                relation.List.SetValue(element, list);
            }
        }

        private static void Delete(SQLiteConnection c, object element, bool recursive)
        {
            if (recursive)
            {
                foreach (Relation relation in Relations(c, element.GetType()))
                {
                    foreach (object child in ChildRows(c, relation, relation.ParentKey.GetValue(element)))
                    {
                        Delete(c, child, recursive);
                    }
                }
            }
            c.Delete(element);
        }

        private static List<object> ChildRows(SQLiteConnection c, Relation relation, object key)
        {
            TableMapping child = relation.ChildMapping;
            string query = "select * from \"" + child.TableName + "\" where \"" + relation.ForeignKey.Name + "\" = ?";
            if (child.PK != null)
            {
                query += " order by \"" + child.PK.Name + "\"";
            }
            return c.Query(child, query, key);
        }

        /// <summary>
        /// One [OneToMany] list of a parent type: the list property, the parent's key column, the
        /// child table and the child's [ForeignKey] column that points at the parent type.
        /// </summary>
        private class Relation
        {
            public PropertyInfo List;
            public TableMapping.Column ParentKey;
            public TableMapping ChildMapping;
            public TableMapping.Column ForeignKey;
        }

        private static IEnumerable<Relation> Relations(SQLiteConnection c, Type parentType)
        {
            foreach (PropertyInfo list in parentType.GetRuntimeProperties())
            {
                if (list.GetCustomAttribute<OneToManyAttribute>(true) == null)
                {
                    continue;
                }

                // The list is a List<child>.
                Type childType = list.PropertyType.GetTypeInfo().GenericTypeArguments[0];
                PropertyInfo foreignKey = childType.GetRuntimeProperties().First(p =>
                    p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.GetTypeInfo().IsAssignableFrom(parentType.GetTypeInfo()) == true);

                TableMapping parentMapping = c.GetMapping(parentType);
                TableMapping childMapping = c.GetMapping(childType);

                yield return new Relation
                {
                    List = list,
                    ParentKey = parentMapping.PK,
                    ChildMapping = childMapping,
                    ForeignKey = childMapping.FindColumnWithPropertyName(foreignKey.Name)
                };
            }
        }
    }
}
