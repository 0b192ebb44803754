/*
 * Serializable data pairing a font with the languages it serves, grouped into font groups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LanguageSettings
{
   public Font font;
   public List<Language> languages;
}

[Serializable]
public class FontGroup
{
   public List<LanguageSettings> languageSettings;
}
