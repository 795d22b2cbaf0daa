// What the dungeon scene (DungeonMain, root StageDemoMaster) and the prefabs it loads hold beyond their root
// scripts' references, as far as the game's code needs it: the links between its objects, the touch field, the
// sizes of the fighters' sprites (their art would give them), the prefabs' scripts and the pools' sizes.
using System;
using System.Linq;
using UnityEngine;

namespace PlayerContent
{
    public static class Dungeon
    {
        // an area centred at (x, y) of w x h pixels
        static Bounds Area(float x, float y, float w, float h) { return new Bounds(new Vector3(x, y, 0), new Vector3(w, h, 1)); }

        public static void Register()
        {
            // the scene's objects refer to each other: the companion and the camera follow the main character
            Placeholders.Links["Otomo.Goshujin"] = "MainChara";
            Placeholders.Links["MovingCamera.Refer"] = "MainChara";
            Placeholders.Links["MovingCamera.RelativeTarget"] = "MainChara";
            Placeholders.Links["DebugInfoScript.MainChara"] = "MainChara";

            // the game's view: the camera script moves the main camera after the character (the UI keeps its own)
            Placeholders.OnCamera.Add("StageDemoMaster.MainCamera");
            Placeholders.OnCamera.Add("MovingChara.MainCamera");

            // the touch field covers the screen and hands the game's touches to the stage
            Placeholders.Scripts["StageDemoMaster.GameMainTouchField"] = new[] { typeof(DunGameTouch) };
            Placeholders.UpLinks.Add("DunGameTouch.TargetScene");
            Placeholders.Values["StageDemoMaster.GameMainTouchField.size"] = new Vector2(Screen.width, Screen.height);
            Placeholders.Areas["StageDemoMaster.GameMainTouchField"] = Area(0, 0, 1, 1);
            // the special attacks' buttons (three slots; those without an attack are disabled)
            Placeholders.ArraySizes["SpecialAttackUI.ButtonEntries"] = 3;
            // the UI camera: a pixel camera on the UI at the origin, drawn over the game's view
            Placeholders.Areas["StageDemoMaster.UICamera"] = new Bounds(new Vector3(0, 0, -10), Vector3.one);
            Placeholders.Values["StageDemoMaster.UICamera.orthographicSize"] = Screen.height / 2f;
            Placeholders.Values["StageDemoMaster.UICamera.depth"] = 1f;

            // the fighters' sprites, in pixels from their feet: body, weapon ahead of it, shield, the SA's reach
            Placeholders.Areas["MovingChara.ThisSprite"] = Area(0, 32, 48, 64);
            Placeholders.Areas["MovingChara.WeaponSprite"] = Area(28, 32, 56, 48);
            Placeholders.Areas["MovingChara.ShieldSprite"] = Area(20, 32, 24, 48);
            Placeholders.Areas["MovingChara.AttackSprite"] = Area(116, 48, 280, 96);
            Placeholders.Areas["EnemyScript.ThisSprite"] = Area(0, 28, 48, 56);
            Placeholders.Areas["BulletBaseScript.ThisSprite"] = Area(0, 0, 16, 16);

            // what the stage shows when a stage is cleared or lost, hidden until then
            Placeholders.Inactive.Add("StageDemoMaster.ClearStage");
            Placeholders.Inactive.Add("StageDemoMaster.StageFailed");

            // animations the code waits on play once
            Placeholders.Values["CautionCutInComponent.MainSprite._playCount"] = 1;
            Placeholders.Values["CharaAndBaloon.CineScreenEffect._playCount"] = 1;
            Placeholders.Values["CharaAndBaloon.MainChara._playCount"] = 1;
            Placeholders.Values["CharaAndBaloon.Baloon._playCount"] = 1;

            // the route window after a floor: a cell for each way on (three at most)
            Placeholders.ArraySizes["WindowRouteComponent.DestinationCells"] = 3;

            // a special attack's charge (SAData assets: the time a hold takes to make it ready)
            Placeholders.Values["SAAssets.FramesRequired"] = 90;
            Placeholders.ArraySizes["SAAssets.ExtraParticlesPrefab"] = 2;
            Placeholders.ObjectScripts["SAAssets.ExtraParticlesPrefab"] = typeof(ParticleSystem);
            Resources.RegisterPrefab("Tutorial/TutorialMaster", typeof(TutorialMaster));

            // the stage's pools (StageDemoMaster's prefabs) and the barrels and weapons lying about
            Placeholders.ObjectScripts["StageDemoMaster.HitEffectPrefab"] = typeof(OneShotAnime);
            Placeholders.ObjectScripts["StageDemoMaster.GuardEffectPrefab"] = typeof(OneShotAnime);
            Placeholders.ObjectScripts["StageDemoMaster.SmallHitEffectPrefab"] = typeof(OneShotAnime);
            Placeholders.ObjectScripts["StageDemoMaster.FloatingTextPrefab"] = typeof(FloatingText);
            Placeholders.ObjectScripts["StageDemoMaster.TreasurePrefab"] = typeof(Treasure);
            Placeholders.ObjectScripts["StageDemoMaster.DamageDigitsPrefab"] = typeof(DamageDigitsComponent);
            Placeholders.ArraySizes["StaticObjectManager.Prefabs"] = 6;
            Placeholders.ArraySizes["SsItemStatsEffectLayer.Cells"] = 15;       // a status: 3 (weapon, shield, accessory); the equip window: a page (15)

            // an enemy prefab's own HP (what one made without a wave's entry has: the tutorial's guard lesson makes one)
            Placeholders.Values["EnemyScript.MaxHP"] = 30;
            // a bullet's or effect's enemy is set when it is fired (empty in its prefab)
            Placeholders.Values["BulletBaseScript.Parent"] = null;
            Placeholders.Values["EffectBaseScript.ParentEnemy"] = null;

            // enemies: PrefabsInDungeon/eNNN (bNNN) carries ENNNScript (BNNNScript), else the plain EnemyScript; the
            // prefabs an enemy pools (its GameObject fields) carry its bullet or effect script
            var game = typeof(StageDemoMaster).Assembly;
            foreach (HSDEnemyType et in Enum.GetValues(typeof(HSDEnemyType)))
            {
                var script = game.GetType(et.ToString().ToUpperInvariant() + "Script");
                if (script == null || !typeof(EnemyScript).IsAssignableFrom(script)) script = typeof(EnemyScript);
                Resources.RegisterPrefab(HSDEnemyTypeExt.ToPrefabPathString(et), script);
                foreach (var f in script.GetFields().Where(x => x.FieldType == typeof(GameObject)))
                {
                    var sub = game.GetType(script.Name.Replace("Script", (f.Name.Contains("Effect") ? "Effect" : "Bullet") + "Script"));
                    if (sub != null) Placeholders.ObjectScripts[script.Name + "." + f.Name] = sub;
                }
            }
        }
    }
}
