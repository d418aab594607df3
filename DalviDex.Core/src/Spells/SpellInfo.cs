using System.Collections.Generic;

namespace DalviDex.Core.Spells
{
    /// <summary>Заклинание из файла заклинаний.</summary>
    public sealed class SpellInfo
    {
        public int Id;
        public string Name;
        public int ClassId;       // 0 – общее для всех классов
        public bool MultiClass;
        public bool IsPassive;
        public string IconName;
        public string Expansion;
        public HashSet<string> Versions;   // клиенты, к которым относится запись
        public string ImageBase64;
    }
}
