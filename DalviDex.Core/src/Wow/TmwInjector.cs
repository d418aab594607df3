using System.Collections.Generic;

namespace DalviDex.Core.Wow
{
    /// <summary>
    /// Сниппеты кода TellMeWhen: TellMeWhenDB.global.CodeSnippets и CodeSnippets каждого профиля
    /// в TellMeWhenDB.profiles. Каждый список – таблица со счётчиком n и записями 1..n с Name и Code.
    /// </summary>
    public static class TmwInjector
    {
        /// <summary>Код сниппета с таким именем или null.</summary>
        public static string FindSnippetCode(Dictionary<string, object> vars, string name)
        {
            foreach (Dictionary<object, object> s in Snippets(vars))
                if (Get(s, "Name") as string == name)
                    return Get(s, "Code") as string;
            return null;
        }

        /// <summary>Имена всех сниппетов: сначала общие, затем профилей.</summary>
        public static List<string> ListSnippets(Dictionary<string, object> vars)
        {
            var names = new List<string>();
            foreach (Dictionary<object, object> s in Snippets(vars))
                if (Get(s, "Name") is string n)
                    names.Add(n);
            return names;
        }

        private static IEnumerable<Dictionary<object, object>> Snippets(Dictionary<string, object> vars)
        {
            object db;
            vars.TryGetValue("TellMeWhenDB", out db);
            var lists = new List<object> { Get(Get(db, "global"), "CodeSnippets") };
            if (Get(db, "profiles") is Dictionary<object, object> profiles)
                foreach (object p in profiles.Values)
                    lists.Add(Get(p, "CodeSnippets"));
            foreach (object list in lists)
            {
                int n = Get(list, "n") is double d ? (int)d : 0;
                for (int i = 1; i <= n; i++)
                    if (Get(list, (double)i) is Dictionary<object, object> s)
                        yield return s;
            }
        }

        /// <summary>A field of a table, or null when t is no table or lacks it.</summary>
        private static object Get(object t, object key)
        {
            object v = null;
            (t as Dictionary<object, object>)?.TryGetValue(key, out v);
            return v;
        }
    }
}
