/// <summary>
/// Turns battle events into short character lines. Each public handler first checks that
/// BattleMiniSefif exists, then asks InBattleSkitMaster.ChooseOne for a line using the current
/// character id and a fixed category number, and hands the result to BattleMiniSefif.Say.
/// Categories run from 1 at stage start to 17, and treasure picks among several categories by box
/// grade. Stage start and end lines are suppressed on the first floor of the current stage in a
/// shuren dungeon.
/// </summary>
public class InBattleMiniSerifProcess : EventObject
{
    // バトル開始時
    public void OnBeginStage()
    {
        var doc = theStage.GetLocalDocuments();

        if ( theStage.BattleMiniSefif == null ) return;
        // Skipped only when both hold: the dungeon is a shuren dungeon and the floor being tried
        // is the first floor of the current stage. Other floors of that dungeon still get a line.
        if ( DungeonStage.IsShurenDungeon(doc.CurrentTryingDungeonId) && StageFloor.GetFirstFloorId(doc.CurrentTryingStageId)==doc.CurrentTryingFloorId) return;
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,1));    
    }

    // 通常フロアバトルクリア後
    public void OnEndStage()
    {
        var doc = theStage.GetLocalDocuments();

        if ( theStage.BattleMiniSefif == null ) return;
        if ( DungeonStage.IsShurenDungeon(doc.CurrentTryingDungeonId) && StageFloor.GetFirstFloorId(doc.CurrentTryingStageId)==doc.CurrentTryingFloorId) return;
        // Category 2 is the end-of-floor line. NextFloorProcess calls this after the clear
        // animation, or straight away in a shuren dungeon.
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,2));    
    }

    // ボス撃破
    public void OnBeatBoss()
    {
        if ( theStage.BattleMiniSefif == null ) return; 
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,3));    
    }
    
    // ボスアピア
    public void OnAppearBoss()
    {
        if ( theStage.BattleMiniSefif == null ) return; 
        // ShowBossWarningProcess calls this once the caution cut-in finishes.
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,4));    
    }

    // コンボ
    public void OnMultiBeats()
    {
        if ( theStage.BattleMiniSefif == null ) return; 
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,5));    
    }

    // アイテムをGET
    public void OnReceiveTreasure(ItemBaseInterface temporary)
    {
        if ( theStage.BattleMiniSefif == null ) return; 
        // The box grade is added to 6, so grade 0 selects category 6 and grade 2 selects 8.
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,6+temporary.BoxGradeForDisplay));    
    }

    // 敵からのダメージ
    public void OnDamaged()
    {
        if ( theStage.BattleMiniSefif == null ) return; 
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,10));    
    }
    // 滅亡ダメージ
    public void OnSeriousDamaged()
    {
        if ( theStage.BattleMiniSefif == null ) return; 
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,11));    
    }

    // スペシャルアビリティ発動
    public void OnSP(int focusState)
    {
        // This one guard covers OnSP01 to OnSP03, which do not check BattleMiniSefif themselves,
        // so calling them directly needs the same check first.
        if ( theStage.BattleMiniSefif == null ) return;

        // focusState 0, 1 and 2 select categories 12, 13 and 14; any other value says nothing.
        switch(focusState)
        {
        case 0:
            OnSP01();
            break;
        case 1:
            OnSP02();
            break;
        case 2:
            OnSP03();
            break;
        }
    }

    // スペシャルアビリティ発動(敵に撃った)
    public void OnSP01()
    {
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,12));    
    }
    // スペシャルアビリティ発動(敵に撃たれた)
    public void OnSP02()
    {
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,13));    
    }
    // スペシャルアビリティ発動(看破)
    public void OnSP03()
    {
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,14));    
    }

    // 気遣い
    public void OnExtra01()
    {
        if ( theStage.BattleMiniSefif == null ) return; 
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,15));    
    }

    // 空腹
    public void OnExtra02()
    {
        if ( theStage.BattleMiniSefif == null ) return; 
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,16));    
    }
    // 疲れた
    public void OnExtra03()
    {
        if ( theStage.BattleMiniSefif == null ) return; 
        theStage.BattleMiniSefif.Say(InBattleSkitMaster.ChooseOne(theStage.GetLocalDocuments().CurrentCharId,17));    
    }
}
