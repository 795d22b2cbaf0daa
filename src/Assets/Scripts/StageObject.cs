/// <summary>
/// ステージ(StageDemoMaster)に置かれて動くもの
/// </summary>
public interface StageObject
{
	StageDemoMaster theStage { get; set; }
}
