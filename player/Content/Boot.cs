// What the boot scenes and the parts every scene shares hold beyond their root scripts' references, as far as the
// game's code needs it (the scenes and their art are not here; everything else is a blank placeholder).
using UnityEngine;

namespace PlayerContent
{
    public static class Boot
    {
        public static void Register()
        {
            Placeholders.Depth = 5;
            Placeholders.ArraySizes["AudioMaster.Groups"] = 4;
            Placeholders.ArraySizes["AudioGroup.Sources"] = 40;
            Placeholders.ArraySizes["AudioGroup.Priority"] = 40;
            Placeholders.ArraySizes["OpSceneScript.TelvoTro"] = 3;
            Placeholders.ArraySizes["OpSceneScript.Phase01Texts"] = 1;
            Placeholders.ArraySizes["OpSceneScript.Phase02Texts"] = 1;
            Placeholders.OnOwnObject.Add("CommonFader.FadePlane");
        }
    }
}
