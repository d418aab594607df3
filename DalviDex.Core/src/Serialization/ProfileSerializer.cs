using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DalviDex.Core.Conditions;
using DalviDex.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace DalviDex.Core.Serialization
{
    /// <summary>
    /// Корень профиля плюс версия формата.
    /// </summary>
    public sealed class ProfileFile
    {
        public int Version { get; set; } = 1;
        public Node Root { get; set; }
    }

    /// <summary>
    /// Loading strips or stubs unknown types before deserializing. Saving writes short type names
    /// through Binder.
    /// </summary>
    public static class ProfileSerializer
    {
        /// <summary>
        /// Типы пишутся коротким именем без сборки; при чтении допускаются
        /// только известные узлы, условия и аргументы.
        /// </summary>
        private sealed class Binder : ISerializationBinder
        {
            /// <summary>
            /// Only concrete types from Node's assembly are mapped, keyed by short name. Two such
            /// types sharing a name make ToDictionary throw on first use of Binder.
            /// </summary>
            private static readonly Dictionary<string, Type> ByName = typeof(Node).Assembly.GetTypes()
                .Where(t => !t.IsAbstract
                    && (typeof(Node).IsAssignableFrom(t)
                        || typeof(ConditionItem).IsAssignableFrom(t)
                        || typeof(Argument).IsAssignableFrom(t)))
                .ToDictionary(t => t.Name);

            public static bool Known(string name) { return ByName.ContainsKey(name); }

            /// <summary>
            /// The assembly name is ignored. Any unmapped $type throws, so FromJson removes unknown
            /// types before deserializing.
            /// </summary>
            public Type BindToType(string assemblyName, string typeName)
            {
                Type t;
                if (ByName.TryGetValue(typeName, out t)) return t;
                throw new JsonSerializationException("Неизвестный тип в профиле: " + typeName);
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                // With no assembly name, $type holds only the short name, for example
                // "Comparison".
                assemblyName = null;
                typeName = serializedType.Name;
            }
        }

        private static JsonSerializerSettings Settings()
        {
            // Auto writes $type only where the runtime type differs from the declared one, so
            // callers pass typeof(ProfileFile) or typeof(Node) as the declared type. Null
            // properties are omitted.
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new Binder(),
                ContractResolver = new Resolver(),
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            };
        }

        private sealed class Resolver : DefaultContractResolver
        {
            // свойства, которые не пишутся в файл
            private static readonly HashSet<string> Skip = new HashSet<string>
            {
                "Title",
                "IsBoolean", "IsBooleanLeft",
                "DisplayName", "Parent", "IsFirst", "IsLast", "Depth", "HasOperator",
            };

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                JsonProperty p = base.CreateProperty(member, ms);
                // Matching is by JSON property name on every type, so any property with one of
                // these names is left out. Parent is rebuilt by FixParents after loading.
                if (Skip.Contains(p.PropertyName)) p.Ignored = true;
                return p;
            }
        }

        public static string ToJson(RootNode root)
        {
            return JsonConvert.SerializeObject(new ProfileFile { Root = root }, typeof(ProfileFile), Settings());
        }

        /// <summary>
        /// Первое имя типа в поддереве, которого нет среди известных, иначе null.
        /// </summary>
        private static string FindUnknown(JToken t)
        {
            // Depth-first search that returns the first unknown $type. Values other than objects
            // and arrays are not inspected.
            JObject o = t as JObject;
            if (o != null)
            {
                JToken tp = o["$type"];
                if (tp != null && !Binder.Known((string)tp)) return (string)tp;
                foreach (JProperty p in o.Properties())
                {
                    string r = FindUnknown(p.Value);
                    if (r != null) return r;
                }
            }
            else
            {
                JArray a = t as JArray;
                if (a != null)
                    foreach (JToken item in a)
                    {
                        string r = FindUnknown(item);
                        if (r != null) return r;
                    }
            }
            return null;
        }

        /// <summary>Номера заклинаний (SpellId) в поддереве, без повторов.</summary>
        private static List<int> CollectSpellIds(JToken t)
        {
            var ids = new List<int>();
            // Recursive descent finds SpellId at any depth. Only positive integers count, kept in
            // first-seen order.
            foreach (JToken v in t.SelectTokens("$..SpellId"))
                if (v.Type == JTokenType.Integer && (int)v > 0 && !ids.Contains((int)v))
                    ids.Add((int)v);
            return ids;
        }

        /// <summary>Условие-заглушка вместо условия неизвестного типа.</summary>
        private static JObject StubComparison()
        {
            // The stub compares constants 0 and 1 with "==" and uses only mapped types, so it
            // deserializes through Binder.
            return JObject.Parse("{ \"$type\": \"Comparison\",\n                \"Left\": { \"$type\": \"ConstantArg\", \"Value\": 0.0 },\n                \"Right\": { \"$type\": \"ConstantArg\", \"Value\": 1.0 },\n                \"Operator\": \"==\", \"BoolOperator\": \"TRUE\" }");
        }

        /// <summary>Все условия неизвестных типов в группе заменяются заглушками;
        /// возвращается имя первого неизвестного типа или null.</summary>
        private static string ReplaceUnknownConditions(JObject group)
        {
            string first = null;
            JArray items = group["Items"] as JArray;
            // A group without an Items array is left as it is and reports nothing.
            if (items == null) return null;
            // The items are copied first because Replace changes the array being enumerated.
            foreach (JObject child in new List<JObject>(items.OfType<JObject>()))
            {
                string bad = FindUnknown(child);
                if (bad == null) continue;
                // Nested groups are repaired item by item instead of being replaced. Any other
                // condition with an unknown type anywhere inside is replaced whole.
                if ((string)child["$type"] == "ConditionGroup")
                {
                    string b = ReplaceUnknownConditions(child);
                    if (b != null && first == null) first = b;
                }
                else
                {
                    child.Replace(StubComparison());
                    if (first == null) first = bad;
                }
            }
            return first;
        }

        /// <summary>
        /// Блоки, тип которых или содержимое (кроме условия и потомков) не резолвятся,
        /// удаляются из дерева до десериализации; неизвестные условия заменяются заглушками.
        /// Сообщения идут в <paramref name="warnings"/>, сведения о блоках — в <paramref name="removed"/>.
        /// </summary>
        private static void DropUnknown(JObject node, List<string> warnings, List<RemovedBlock> removed)
        {
            JArray children = node["Children"] as JArray;
            if (children == null) return;   // у листа потомков нет
            // The children are copied first because Remove changes the array being enumerated.
            foreach (JObject ch in new List<JObject>(children.OfType<JObject>()))
            {
                string type = (string)ch["$type"];
                // A child without $type counts as known.
                bool known = type == null || Binder.Known(type);
                string bad = null;
                foreach (JProperty p in ch.Properties())
                {
                    if (p.Name == "Children" || p.Name == "Condition") continue;   // условие чинится отдельно, потомки — рекурсивно
                    bad = FindUnknown(p.Value);
                    if (bad != null) break;
                }
                if (!known || bad != null)
                {
                    // The reported type is the block's own type when that is unknown, otherwise
                    // the first unknown type found inside it.
                    string realBad = known ? bad : type;
                    // This counts every object with $type in the block, the block itself included.
                    int n = ch.DescendantsAndSelf().OfType<JObject>().Count(x => x["$type"] != null);
                    warnings.Add("Удалён блок «" + type + "» (всего элементов: " + n + "): неизвестный тип «" + realBad + "».");
                    removed.Add(new RemovedBlock { BlockType = type, UnknownType = realBad, Elements = n, SpellIds = CollectSpellIds(ch), Dropped = true });
                    ch.Remove();
                    continue;
                }
                JObject cond = ch["Condition"] as JObject;
                if (cond != null)
                {
                    string b = ReplaceUnknownConditions(cond);
                    if (b != null)
                    {
                        warnings.Add("В блоке «" + type + "» устаревшее условие «" + b + "» заменено заглушкой.");
                        // A repaired block keeps Dropped false. Its SpellIds come only from its
                        // children, not from the block itself.
                        removed.Add(new RemovedBlock { BlockType = type, UnknownType = b, Elements = ch.DescendantsAndSelf().OfType<JObject>().Count(x => x["$type"] != null), SpellIds = CollectSpellIds(ch["Children"] ?? new JArray()) });
                    }
                }
                // Recursion runs only on blocks that survived, after their condition is repaired.
                DropUnknown(ch, warnings, removed);
            }
        }

        /// <summary>
        /// Неизвестные записи вычищаются сразу после парсинга, затем профиль
        /// десериализуется; что было вычищено — в <see cref="LastWarnings"/> и <see cref="LastRemoved"/>.
        /// </summary>
        public static RootNode FromJson(string json)
        {
            var warnings = new List<string>();
            var removed = new List<RemovedBlock>();
            // Malformed JSON throws here, before LastWarnings and LastRemoved are replaced.
            JObject jobj = JObject.Parse(json);
            JObject root = jobj["Root"] as JObject;
            if (root != null)
                DropUnknown(root, warnings, removed);
            // Results are stored before deserialization, so they describe this load even when
            // ToObject or the root check then throws. They are static and replaced by every load.
            LastWarnings = warnings;
            LastRemoved = removed;
            JsonSerializer ser = JsonSerializer.Create(Settings());
            ProfileFile f = jobj.ToObject<ProfileFile>(ser);
            // A Root that deserializes to any Node other than RootNode is rejected the same way as
            // a missing one.
            RootNode r = f == null ? null : f.Root as RootNode;
            if (r == null)
                throw new InvalidDataException("Файл профиля не содержит корневого элемента.");
            // Parent links are not serialized, so they are restored here.
            r.FixParents();
            return r;
        }

        /// <summary>Предупреждения последней загрузки профиля.</summary>
        public static List<string> LastWarnings { get; private set; } = new List<string>();
        /// <summary>Блоки, удалённые или исправленные при последней загрузке.</summary>
        public static List<RemovedBlock> LastRemoved { get; private set; } = new List<RemovedBlock>();
        /// <summary>Блок, удалённый или исправленный при загрузке.</summary>
        public sealed class RemovedBlock
        {
            /// <summary>Тип блока в файле.</summary>
            public string BlockType { get; set; }
            /// <summary>Имя неизвестного типа.</summary>
            public string UnknownType { get; set; }
            /// <summary>Всего элементов в поддереве блока (себя тоже).</summary>
            public int Elements { get; set; }
            /// <summary>Номера заклинаний из блока.</summary>
            public List<int> SpellIds { get; set; } = new List<int>();
            /// <summary>Блок удалён целиком (не условие внутри).</summary>
            public bool Dropped { get; set; }
        }

        /// <summary>
        /// An existing file at path is overwritten.
        /// </summary>
        public static void Save(RootNode root, string path) { File.WriteAllText(path, ToJson(root)); }

        /// <summary>
        /// This goes through FromJson, so LastWarnings and LastRemoved are updated.
        /// </summary>
        public static RootNode Load(string path) { return FromJson(File.ReadAllText(path)); }

        /// <summary>Узел с потомками и условиями в JSON, с типами.</summary>
        public static string NodeToJson(Node node) { return JsonConvert.SerializeObject(node, typeof(Node), Settings()); }

        /// <summary>Узел из JSON; у контейнера восстанавливаются ссылки на родителей.</summary>
        public static Node NodeFromJson(string json) { Node n = (Node)JsonConvert.DeserializeObject(json, typeof(Node), Settings()); ContainerNode c = n as ContainerNode; if (c != null) c.FixParents(); return n; }

        /// <summary>Глубокая копия узла через сериализатор.</summary>
        public static T Clone<T>(T node) where T : Node { JsonSerializerSettings s = Settings(); T c = (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(node, typeof(Node), s), typeof(Node), s); ContainerNode cc = c as ContainerNode; if (cc != null) cc.FixParents(); return c; }
    }
}
