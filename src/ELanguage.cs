/*
 * Lists eleven serializable languages, from English at 0 to CONTROL at 10.
 */
using System;

[Serializable]
public enum ELanguage
{
    English,
    frFR,
    deDE,
    JP,
    zhCN,
    itIT,
    esES,
    KOR,
    ptBR,
    ruRU,
    CONTROL
}
