using Mimenia.SDK.Entities;

/// <summary>
/// Drop target for selling a building: a building dragged onto it is offered for sale
/// (UISaleBuilding) instead of being put into storage.
/// </summary>
public class SaleButton : InStorageButton
{
    public override void PointerUp(EntityBase entity)
    {
        UISaleBuilding.Show(entity);
    }
}
