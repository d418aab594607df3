-- Слой совместимости с клиентом 3.3.5a: то, что вызывают условия и чего в этом клиенте нет.
C_Spell = C_Spell or {}

-- В 3.3.5a заклинания не подменяются, поэтому ответ – сам номер заклинания.
if not C_Spell.GetOverrideSpell then
    function C_Spell.GetOverrideSpell(spellID)
        return spellID
    end
end
