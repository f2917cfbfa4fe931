/*
 * Resolves display names and descriptions for game objects, and expands parameter tokens inside
 * localized strings. GetName and GetDescription try components in a fixed order and fall back to
 * the catalog entry. LocalizeString replaces each "{index.Type}" token by handing the matching
 * argument to GetParameterStringValue, which can call back into GetName, GetDescription or
 * LocalizeString, so expansion may recurse. LocalizeError and WrapErrorString put text inside a
 * rich-text color tag. The class is static and keeps no per-call state.
 */
using System;
using System.Text;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Service
{
    public static class Localization
    {

        private const bool kWriteToFile = true;
        public const string kXmlLocResourceName = "Localization/xml/en-US";
        /// <summary>
        /// IsFormattedLikeLocKey checks a string against this prefix.
        /// </summary>
        public const string kLocKeyPrefix = "$[";
        public const char kLocKeyPostfix = ']';
        private const char kBracketOpen = '{';
        private const char kBracketClose = '}';
        private const char kIndexSeparator = '.';

        private static string[] kLineSeparators = new string[] { "\r\n", "\n" };

        public static string CurrentSelectedLanguage = "EN-US";

        public static void Init()
        {
        }

        /// <summary>
        /// Tries the sources in this order: NameComponent, then the CharacterInstanceComponent
        /// description, then CharacterDescriptionComponent, then the localized catalog name. It
        /// returns null if none of them is present. The flag is passed only to NameComponent.
        /// </summary>
        public static string GetName(GameObject obj, bool useFullNameCompName = false)
        {
            NameComponent nameComp = obj.GetComponent<NameComponent>();
            if (nameComp != null)
            {
                return nameComp.GetName(useFullNameCompName);
            }

            CharacterInstanceComponent characterInstanceComp = obj.GetComponent<CharacterInstanceComponent>();
            if (characterInstanceComp != null)
            {
                return characterInstanceComp.Description.FullName;
            }

            CharacterDescriptionComponent characterDescriptionComponent = obj.GetComponent<CharacterDescriptionComponent>();
            if (characterDescriptionComponent != null)
            {
                return characterDescriptionComponent.FullName;
            }

            CatalogInfo cInfo = Services.Catalog.GetCatalog(obj);
            if (cInfo != null)
            {
                return (LocalizeString(cInfo.Name));
            }

            return null;
        }

        /// <summary>
        /// An object's CharacterInstanceComponent profession replaces its own ProfessionComponent
        /// whenever that component exists. If the instance's Profession is null, the catalog
        /// description is used even when a ProfessionComponent is attached.
        /// </summary>
        public static string GetDescription(GameObject obj)
        {
            ProfessionComponent profession = obj.GetComponent<ProfessionComponent>();

            CharacterInstanceComponent characterInstanceComp = obj.GetComponent<CharacterInstanceComponent>();
            if (characterInstanceComp != null)
            {
                profession = characterInstanceComp.Profession;
            }

            if (profession != null)
            {
                return profession.GetLocalizedCharacterDescription();
            }
            
            CatalogInfo cInfo = Services.Catalog.GetCatalog(obj);
            if (cInfo != null)
            {
                return (LocalizeString(cInfo.Description));
            }

            return null;
        }

        /// <summary>
        /// Turns one token argument into text according to its type word. It returns null when the
        /// type is unknown or the object is of an unsupported kind, and the caller then drops the
        /// token.
        /// </summary>
        public static string GetParameterStringValue(string paramType, object obj)
        {
            // our string delimiter supports object or string parameters - the string ones are stored as a static key!
            string directStr = obj as string;
            switch(paramType)
            {
                case "Name":
                    {
                        // A plain string argument is used as-is, so callers can pass text that is
                        // already resolved in place of an object.
                        if( directStr != null)
                        {
                            return directStr;
                        }
                        GameObject gameObject = obj as GameObject;
                        if( gameObject != null )
                        {
                            return GetName(gameObject);
                        }

                        CatalogInfo catalog = obj as CatalogInfo;
                        if (catalog != null)
                        {
                            return (LocalizeString(catalog.Name));
                        }
                        break;
                    }
                case "Description":
                    {
                        if( directStr != null )
                        {
                            return directStr;
                        }

                        // The order differs from "Name": a CatalogInfo is checked before a
                        // GameObject here.
                        CatalogInfo catInfo = obj as CatalogInfo;
                        if (catInfo != null)
                        {
                            return (LocalizeString(catInfo.Description));
                        }

                        GameObject gameObject = obj as GameObject;
                        if( gameObject != null )
                        {
                            return GetDescription(gameObject);
                        }

                        break;
                    }
                case "NameCompName":
                    {
                        GameObject gameObject = obj as GameObject;
                        if( gameObject != null)
                        {
                            NameComponent nameComp = gameObject.GetComponent<NameComponent>();
                            if (nameComp != null)
                            {
                                return nameComp.GetName(false);
                            }
                            // At this point nameComp is null, so GetName goes on to the character
                            // components and the catalog.
                            return GetName(gameObject, false);
                        }
                        break;
                    }
                case "String":
                    {
                        var locStr = obj as LocalizedString;
                        if (locStr != null) return locStr.GetLocalizedString();
                        return obj.ToString();
                    }
                // Profession lookup follows the same preference as GetDescription, except that the
                // object's own ProfessionComponent is tried first.
                case "Profession":
                case "ProfessionA":
                    {
                        GameObject gameObject = obj as GameObject;
                        ProfessionComponent profession = gameObject != null ? gameObject.GetComponent<ProfessionComponent>() : null;
                        if (profession == null && gameObject != null)
                        {
                            CharacterInstanceComponent characterInstanceComp = gameObject.GetComponent<CharacterInstanceComponent>();
                            if (characterInstanceComp != null)
                            {
                                profession = characterInstanceComp.Profession;
                            }
                        }

                        if (profession != null)
                        {
                            ProfessionAssetDefinition assetDef = profession.CurrentProfessionTuning;
                            // The object is passed as argument 0, so a profession name text can
                            // itself contain tokens such as "{0.Name}" that refer back to the
                            // character.
                            return LocalizeString(paramType == "ProfessionA" ? assetDef.IndefiniteArticleName:assetDef.Name, gameObject);
                        }

                        break;
                    }
                case "Number":
                    {
                        return obj.ToString();
                    }

                default:
                    {
                        Debug.LogError("Unknown localization parameter type " + paramType);
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// When the key is empty, the raw table entry key name is expanded in place of a
        /// translation. Example: text "Hello {0.Name}!" with objs ["crate"]. The open brace is at 6
        /// and the close brace at 13, so "Hello " is appended and the inner "0.Name" splits into
        /// index 0 and type "Name". This resolves to "crate". Since 14 &lt; 15, the remainder "!"
        /// is scanned next, has no braces, and is appended, giving "Hello crate!".
        /// </summary>
        public static string LocalizeString(LocalizedString key, params object[] objs)
        {
            string lockey;

            if (key.IsEmpty) {
                Debug.LogWarning("Could not Loc Key: " + key);
                lockey = key.TableEntryReference.Key ?? string.Empty;
            } else {
                lockey = key.GetLocalizedString();
            }

            StringBuilder sb = new StringBuilder();

            int bracketOpenIndex = lockey.IndexOf(kBracketOpen);
            int bracketCloseIndex = lockey.IndexOf(kBracketClose);

            // A '}' that comes before the first '{' ends expansion. For "a}b{0.Name}" the close
            // index 1 is smaller than the open index 3, so the whole string is output unchanged.
            while (bracketOpenIndex >= 0 && (bracketCloseIndex >= 0 && bracketCloseIndex > bracketOpenIndex))
            {
                if (bracketOpenIndex > 0)
                {
                    sb.Append(lockey.Substring(0, bracketOpenIndex));
                }
                
                string substr = lockey.Substring(bracketOpenIndex + 1, bracketCloseIndex - bracketOpenIndex - 1);
                string[] locStringRef = substr.Split(kIndexSeparator);

                // Only "index.Type" pairs are substituted. If the index fails to parse or is out
                // of range, the error is logged and the token is dropped from the output.
                if (locStringRef.Length == 2)
                {
                    int index = -1;
                    if (int.TryParse(locStringRef[0], out index))
                    {
                        if (index < 0 || index >= objs.Length)
                        {
                            Debug.LogError("Index out of range of passed in parameters! index: " + index);
                        }
                        else
                        {
                            string res = GetParameterStringValue(locStringRef[1], objs[index]);
                            if (res != null)
                            {
                                sb.Append(res);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Failed to parse int index from " + locStringRef[0]);
                    }
                }
                else
                {
                    // A token such as "{x}" or "{a.b.c}" is not split into exactly two parts, so
                    // its inner text is kept without the braces.
                    Debug.LogError("Could not parse loc parameter " + substr + " into an index and string name pair");
                    sb.Append(substr);
                }

                // are we near the end of the string?
                if(bracketCloseIndex + 1 < lockey.Length )
                {
                    // pare down our string so we can search for additional parameters
                    lockey = lockey.Substring(bracketCloseIndex + 1);
                    bracketOpenIndex = lockey.IndexOf(kBracketOpen);
                    bracketCloseIndex = lockey.IndexOf(kBracketClose);
                }
                else
                {
                    // nothing left, so clear everything just in case
                    bracketOpenIndex = -1;
                    bracketCloseIndex = -1;
                    // Clearing the text keeps the final Append from adding anything twice.
                    lockey = string.Empty;
                }
            }

            // if there is anything left, then just use it!
            sb.Append(lockey);

            return sb.ToString();
        }

        /// <summary>
        /// Expands the key with the same arguments as LocalizeString, then wraps the result in a
        /// fixed error color tag.
        /// </summary>
        public static string LocalizeError(LocalizedString tooltipKey,  params object[] objs)
        {
            return "<color=#FF614B>" + LocalizeString(tooltipKey, objs) + "</color>";
        }

        /// <summary>
        /// Applies the same color tag to text that is already localized, without parsing any
        /// tokens.
        /// </summary>
        public static string WrapErrorString(string errorAlreadyLocalized)
        {
            return "<color=#FF614B>" + errorAlreadyLocalized + "</color>";
        }

        public static bool IsFormattedLikeLocKey(string possibleKey)
        {
            // Only the prefix is checked, not the closing postfix.
            return possibleKey.StartsWith(kLocKeyPrefix);
        }
    }
}
