using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace DalviDex.Core.Spells
{
    /// <summary>Клиент игры из файла заклинаний.</summary>
    public sealed class ClientInfo
    {
        /// <summary>
        /// Id, Name and Inherits come straight from the Client element's attributes, and Name falls
        /// back to Id.
        /// </summary>
        public string Id;
        public string Name;
        public string Inherits;   // от какого клиента наследуется
    }

    /// <summary>
    /// Неизменяемый индекс заклинаний. Поиск линейный по подстроке и номеру.
    /// </summary>
    public sealed class SpellDatabase
    {
        private readonly List<SpellInfo> _spells = new List<SpellInfo>();
        private readonly Dictionary<int, SpellInfo> _byId = new Dictionary<int, SpellInfo>();

        public int Count { get { return _spells.Count; } }

        /// <summary>Только список клиентов, без чтения заклинаний.</summary>
        public static List<ClientInfo> ReadClients(string path)
        {
            var list = new List<ClientInfo>();
            // Prohibit makes a DOCTYPE raise XmlException instead of being processed, and
            // whitespace-only nodes are skipped.
            var settings = new XmlReaderSettings { IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Prohibit };
            using (XmlReader r = XmlReader.Create(path, settings))
            {
                while (r.Read())
                {
                    if (r.NodeType != XmlNodeType.Element) continue;
                    // Scanning stops at the first Spell or IconImage element, so Client elements
                    // placed after one are not listed here, though Load still reads them.
                    if (r.Name == "Client")
                        list.Add(new ClientInfo
                        {
                            Id = r.GetAttribute("Id"),
                            Name = r.GetAttribute("Name") ?? r.GetAttribute("Id"),
                            Inherits = r.GetAttribute("Inherits"),
                        });
                    else if (r.Name == "Spell" || r.Name == "IconImage")
                        break;   // клиенты идут в начале файла
                }
            }
            return list;
        }

        /// <summary>
        /// Загрузка из XML. <paramref name="clientId"/> — клиент,
        /// под который строится индекс: при нескольких версиях записи одного
        /// номера берётся версия, ближайшая к этому клиенту по цепочке наследования.
        /// </summary>
        public static SpellDatabase Load(string path, string clientId = null)
        {
            var db = new SpellDatabase();
            var raw = new List<SpellInfo>();

            var clients = new Dictionary<string, ClientInfo>(StringComparer.OrdinalIgnoreCase);
            // картинки иконок по имени иконки
            var iconImageByName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var settings = new XmlReaderSettings { IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Prohibit };
            using (XmlReader r = XmlReader.Create(path, settings))
            {
                while (r.Read())
                {
                    if (r.NodeType != XmlNodeType.Element) continue;

                    if (r.Name == "Client")
                    {
                        string id = r.GetAttribute("Id");
                        // Clients without Id are ignored. A repeated Id, compared ignoring case,
                        // replaces the earlier entry.
                        if (!string.IsNullOrEmpty(id))
                            clients[id] = new ClientInfo
                            {
                                Id = id,
                                Name = r.GetAttribute("Name") ?? id,
                                Inherits = r.GetAttribute("Inherits"),
                            };
                        continue;
                    }

                    if (r.NodeType == XmlNodeType.Element && r.Name == "IconImage")
                    {
                        string nm = r.GetAttribute("Name");
                        // The subtree reader covers only this element, and disposing it leaves the
                        // outer reader past its content. ReadElementContentAsString throws if
                        // IconImage has nested elements. A later IconImage with the same name
                        // overwrites the earlier image.
                        using (XmlReader sub = r.ReadSubtree())
                        {
                            sub.Read();
                            string image = sub.IsEmptyElement ? "" : sub.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(nm) && !string.IsNullOrEmpty(image))
                                iconImageByName[nm] = image;
                        }
                        continue;
                    }

                    if (r.NodeType != XmlNodeType.Element || r.Name != "Spell")
                        continue;

                    // Spells whose ID is missing, zero, negative or unparsable are dropped.
                    SpellInfo s = ReadSpell(r.ReadSubtree());
                    if (s != null && s.Id > 0)
                        raw.Add(s);
                }
            }

            // клиент и все его предки по наследованию, клиент — первый
            var chain = new List<string>();
            // The requested id enters the chain even when no Client declares it. The walk stops at
            // an unknown id or a repeat, so an inheritance cycle ends: C inheriting B, B
            // inheriting A gives [C, B, A].
            if (!string.IsNullOrWhiteSpace(clientId) && clients.Count > 0)
            {
                string c = clientId;
                while (c != null && !chain.Contains(c, StringComparer.OrdinalIgnoreCase))
                {
                    chain.Add(c);
                    ClientInfo info;
                    c = clients.TryGetValue(c, out info) ? info.Inherits : null;
                }
            }

            // для каждого номера — версия с наименьшим рангом в цепочке клиента
            var best = new Dictionary<int, KeyValuePair<int, SpellInfo>>();
            foreach (SpellInfo s in raw)
            {
                // Rank is the index of the first chain client listed in Ver, so with [C, B, A] a
                // record for "B,A" ranks 1. Records without Ver, or any record when there is no
                // chain, rank 0 and tie with an exact client match.
                int rank = 0;
                if (chain.Count > 0 && s.Versions != null && s.Versions.Count > 0)
                {
                    rank = -1;
                    for (int k = 0; k < chain.Count; k++)
                        if (s.Versions.Contains(chain[k])) { rank = k; break; }
                    if (rank < 0) continue;   // этой версии нет ни в одном предке
                }
                KeyValuePair<int, SpellInfo> cur;
                // Strict less-than keeps the earliest record in file order among equal ranks.
                if (!best.TryGetValue(s.Id, out cur) || rank < cur.Key)
                    best[s.Id] = new KeyValuePair<int, SpellInfo>(rank, s);
            }

            // This second pass keeps file order in _spells. ReferenceEquals picks the winning
            // record rather than any record with the same number.
            foreach (SpellInfo s in raw)
            {
                KeyValuePair<int, SpellInfo> cur;
                if (best.TryGetValue(s.Id, out cur) && ReferenceEquals(cur.Value, s)
                    && !db._byId.ContainsKey(s.Id))
                {
                    db._spells.Add(s);
                    db._byId.Add(s.Id, s);
                }
            }

            // заклинания без своей картинки получают её из IconImage по имени иконки
            if (iconImageByName.Count > 0)
                foreach (SpellInfo s in db._spells)
                {
                    string img;
                    // Only spells with an empty image are filled, and the icon name lookup ignores
                    // case. The stored SpellInfo objects are changed in place.
                    if (string.IsNullOrEmpty(s.ImageBase64) && !string.IsNullOrEmpty(s.IconName)
                        && iconImageByName.TryGetValue(s.IconName, out img))
                        s.ImageBase64 = img;
                }
            return db;
        }

        private static SpellInfo ReadSpell(XmlReader sub)
        {
            // Name and IconName start as empty strings so Search can call Name.IndexOf without
            // null checks. Id stays 0 when no ID child exists.
            var s = new SpellInfo { Name = "", IconName = "" };
            using (sub)
            {
                sub.Read();   // встаёт на Spell

                // подэлементы читаются целиком, по одному уровню вложенности
                sub.Read();
                while (!sub.EOF)
                {
                    // Text, comments and end tags are stepped over.
                    if (sub.NodeType != XmlNodeType.Element) { sub.Read(); continue; }
                    string name = sub.Name;
                    // An empty child such as <Image/> leaves the field at its default.
                    if (sub.IsEmptyElement)
                    {
                        sub.Read();   // пустой элемент пропускается
                        continue;
                    }
                    // This advances past the child, so no extra Read follows. It throws if the
                    // child has nested elements. Children with unrecognised names are read and
                    // discarded.
                    string value = sub.ReadElementContentAsString();

                    switch (name)
                    {
                        case "ID":         s.Id = ParseInt(value); break;
                        case "Name":       s.Name = value; break;
                        case "ClassID":    s.ClassId = ParseInt(value); break;
                        // Only the exact lowercase "true" sets the flag; "True" or "1" give false.
                        case "MultiClass": s.MultiClass = value == "true"; break;
                        case "IsPassive":  s.IsPassive = value == "true"; break;
                        case "Icon":       s.IconName = value; break;
                        case "Exp":        s.Expansion = value; break;
                        case "Ver":
                            // Versions are split on comma, semicolon or space and match client ids
                            // ignoring case. A second Ver element replaces the first.
                            s.Versions = new HashSet<string>(
                                value.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries),
                                StringComparer.OrdinalIgnoreCase);
                            break;
                        case "Image":      s.ImageBase64 = value; break;
                    }
                }
            }
            return s;
        }

        private static int ParseInt(string v)
        {
            int n;
            // Unparsable or out-of-range text yields 0.
            return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : 0;
        }

        /// <summary>Заклинание точно по номеру или null.</summary>
        public SpellInfo GetById(int id)
        {
            SpellInfo s;
            return _byId.TryGetValue(id, out s) ? s : null;
        }

        /// <summary>
        /// Поиск по подстроке имени или началу номера.
        /// Сначала точный номер, затем совпадения в начале имени, затем по алфавиту;
        /// пустой запрос возвращает заклинания по алфавиту.
        /// </summary>
        public List<SpellInfo> Search(string query, int? classId = null, bool includePassive = false, int limit = 300)
        {
            IEnumerable<SpellInfo> src = _spells;

            if (!includePassive)
                src = src.Where(s => !s.IsPassive);

            if (classId.HasValue)
            {
                int c = classId.Value;
                // Spells with ClassId 0 and MultiClass spells pass every class filter.
                src = src.Where(s => s.ClassId == 0 || s.ClassId == c || s.MultiClass);
            }

            query = (query ?? "").Trim();
            if (query.Length > 0)
            {
                int id;
                // A numeric query also matches ids by prefix: "12" matches 12, 120 and 1234.
                bool numeric = int.TryParse(query, NumberStyles.Integer, CultureInfo.InvariantCulture, out id);

                src = src.Where(s => s.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                    || (numeric && s.Id.ToString(CultureInfo.InvariantCulture).StartsWith(query, StringComparison.Ordinal)));

                // Exact id comes first, then names starting with the query, then the rest. Within
                // each group, names sort by current culture ignoring case.
                src = src.OrderBy(s => numeric && s.Id == id ? 0 : s.Name.StartsWith(query, StringComparison.OrdinalIgnoreCase) ? 1 : 2)
                         .ThenBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase);
            }
            else
            {
                src = src.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase);
            }

            // A limit of zero or less returns every match.
            return (limit > 0 ? src.Take(limit) : src).ToList();
        }
    }
}
