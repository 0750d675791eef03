/*
 * Wraps NHibernate with a SQLite session factory and provides static helpers to save, query,
 * update and delete mapped entities. Init builds the factory from AppOptions.ConnStr and must run
 * before any other call. Each helper opens its own session and disposes it before returning, so
 * returned entities are detached. Changes to them persist only through SaveOne, UpdateOne or
 * Update.
 */
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxviNo
{
    public class DBService
    {
        public static ISessionFactory DBSessionFactory { get; private set; }
        public static void Init()
        {
            //加载配置
            JObject config = new JObject
            {
                { "ConnectionString", AppOptions.ConnStr },
                { "Dialect", "NHibernate.Dialect.SQLiteDialect" },
                { "Driver", "NHibernate.Driver.SQLite20Driver" }
            };
            //创建会话工厂
            DBSessionFactory = NHibernateHelper.CreateSessionFactory(config);
        }

        //保存一条记录
        public static void SaveOne<T>(T t) where T : class
        {
            using (var session = DBSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    session.Save(t);
                    transaction.Commit();
                }
            }
        }

        //更新一条记录
        public static void UpdateOne<T>(object id, T t) where T : class
        {
            using (var session = DBSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // Attaches the detached object t to this session as the row with that id, so
                    // its current values are written on commit.
                    session.Update(t, id);
                    transaction.Commit();
                }
            }
        }

        //更新
        public static void Update<T>(Junction junction, Action<List<T>, ISession> action) where T : class
        {
            // Loads the matching rows (every row when junction is null) in one session, lets the
            // action change them, and commits. The action receives the session so it can call
            // Update or other operations inside the same transaction.
            using (var session = DBSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    List<T> datas;
                    if (junction != null)
                        datas = session.CreateCriteria<T>().Add(junction).List<T>().ToList();
                    else
                        datas = session.CreateCriteria<T>().List<T>().ToList();

                    action.Invoke(datas, session);
                    transaction.Commit();
                }
            }
        }
        //全部查询
        public static List<T> FindAll<T>() where T : class
        {
            using (var session = DBSessionFactory.OpenSession())
            {
                return session.CreateCriteria<T>().List<T>().ToList();
            }
        }

        //条件查询
        public static List<T> FindAll<T>(Junction junction) where T : class
        {
            using (var session = DBSessionFactory.OpenSession())
            {
                return session.CreateCriteria<T>()
                    .Add(junction)
                    .List<T>()
                    .ToList();
            }
        }
        //分页查询
        public static List<T> FindPage<T>(Junction junction, int pageNumber, int pageSize) where T : class
        {
            using (var session = DBSessionFactory.OpenSession())
            {
                // pageNumber is 1-based: pageNumber 3 with pageSize 20 skips 40 rows and returns
                // up to 20.
                return session.CreateCriteria<T>()
                    .Add(junction)
                    .SetFirstResult((pageNumber - 1) * pageSize)
                    .SetMaxResults(pageSize)
                    .List<T>()
                    .ToList();
            }
        }

        //查询一条记录
        public static T FindOne<T>(Junction junction) where T : class
        {
            using (var session = DBSessionFactory.OpenSession())
            {
                // SetMaxResults(1) stops UniqueResult from throwing when several rows match, so
                // the first row is returned, or null when none match.
                return session.CreateCriteria<T>()
                    .Add(junction)
                    .SetMaxResults(1)
                    .UniqueResult<T>();
            }
        }

        //通过ID删除对象
        public static void Delete<T>(object id) where T : class
        {
            using (var session = DBSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // When no row has that id, nothing is deleted and the transaction is disposed
                    // without a commit.
                    var t = session.Get<T>(id);
                    if (t != null)
                    {
                        session.Delete(t);
                        transaction.Commit();
                    }
                }
            }
        }
        public static void Delete(string query)
        {
            using (var session = DBSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // query is HQL rather than SQL, so it names mapped entities, and the
                    // affected-row count is not returned to the caller.
                    int cnt = session.CreateQuery(query).ExecuteUpdate();
                    transaction.Commit();
                }
            }
        }

        //删除类型的全部对象
        public static void DeleteAll<T>() where T : class
        {
            using (var session = DBSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // The HQL uses the class name of T as the entity name, e.g. DeviceEntity, so
                    // it clears that class's table in one bulk statement without loading any rows.
                    string query = "DELETE FROM " + typeof(T).Name;
                    session.CreateQuery(query).ExecuteUpdate();
                    transaction.Commit();
                }
            }
        }


    }
}
