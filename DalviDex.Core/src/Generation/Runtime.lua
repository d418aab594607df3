-- Встроенный рантайм Rotation Maker. Маркеры $…$ заполняет RuntimeLua.RenderNative,
-- комментарии убираются при загрузке.
$Compat$
local Config = $Config$

-- Юниты фокуса, пары «заклинание – клавиша» и макросы привязок.
local FocusUnits = {
$FocusUnits$
}

local BindingPairs = {
$BindingPairs$
}

local BindingMacros = {
$BindingMacros$
}

-- Пользовательский код профиля.
$UserCode$

-- Выбор заклинания: тело генерирует Rotation Maker из условий профиля.
function SpellSelector()
$SpellSelector$
end
