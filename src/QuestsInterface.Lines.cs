using UnityEngine.UI;

/// <summary>
/// The quest window's objective lines and texts.
/// </summary>
public partial class QuestsInterface
{
    /// <summary>
    /// Adds a line for the objective to the goal list, reusing a hidden line when there is one.
    /// </summary>
    private void Fill(QuestActions.Objective _objective)
    {
        questItem.GetItem<QuestLine>().Init(_objective);
    }

    /// <summary>
    /// Removes from the title and the description the slots ("[object]", ...) that no value
    /// filled.
    /// </summary>
    private void Slots(params string[] _slots)
    {
        foreach (string slot in _slots)
        {
            Clear(titleText, slot);
            Clear(descriptionText, slot);
        }
    }

    private static void Clear(Text _text, string _slot)
    {
        if (_text != null && !string.IsNullOrEmpty(_text.text))
            _text.text = _text.text.Replace(_slot, string.Empty);
    }

    /// <summary>
    /// The stage the shown quest is at, that is how many of its stages lie behind it.
    /// </summary>
    private int _GetAfter()
    {
        if (_questActionsOrder == null || _questActionsOrder.OwnerQuest == null)
            return 0;
        return _questActionsOrder.OwnerQuest.GetIndex();
    }
}
