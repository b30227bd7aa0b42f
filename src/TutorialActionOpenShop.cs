/*
 * Opens the shop window on its default view, on one entity type, or on a category, as chosen by
 * targetType.
 */
using Mimenia.SDK.Entities;

public class TutorialActionOpenShop : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Windows/OpenShop";

    public enum Type
    {
        Normal,
        Entity,
        Category
    }

    [UnityEngine.SerializeField] private Type targetType;
    /// <summary>
    /// Read as an EntityDatabase index in Entity mode and cast to EntityCategory in Category mode.
    /// It is unused in Normal mode.
    /// </summary>
    [UnityEngine.SerializeField] private int targetIndex;

    #region Type

    protected override void Begin()
    {
        switch (targetType)
        {
            case Type.Normal:
                ShopWindow.Show();
                break;
            case Type.Category:
                ShopWindow.Show((EntityCategory)targetIndex);
                break;
            default:
                if (targetType == Type.Entity)
                {
                    ShopWindow.Show(EntityDatabase.instance[targetIndex]);
                }
                break;
        }

        Complete();
    }

    #endregion
}
