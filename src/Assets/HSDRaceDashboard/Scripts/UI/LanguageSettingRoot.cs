/*
 * Reflects the stored language preference in the toggles: the default toggle when no explicit
 * language is set, otherwise Japanese or English. Any other saved language turns no toggle on.
 */
using UnityEngine.UI;
using UnityEngine;

public class LanguageSettingRoot : LocalMono {

    public Toggle LangDefault, LangJapanese, LangEnglish;

    public void Init() {
        if ( HSDPlayerPrefs.IsDefaultLanguageSetting ) {
            LangDefault.isOn = true;
        } else {
            var l = HSDPlayerPrefs.GetSystemLanguage();
            switch ( l ) {
                case SystemLanguage.Japanese:
                    LangJapanese.isOn = true;
                    break;
                case SystemLanguage.English:
                    LangEnglish.isOn = true;
                    break;
            }
        }
    }
}
