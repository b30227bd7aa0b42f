/// <summary>
/// One step of a tutorial as its controller lists it (see ITutorialStageController.GetStages).
/// </summary>
public interface ITutorialStage
{
}
