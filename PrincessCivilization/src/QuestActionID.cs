/*
 * Identifies the kinds of action a quest step can perform.
 */
namespace PrincessCivilization
{
    public enum QuestActionID
    {
        Debug,
        Line,
        Money,
        XP,
        TaskCompletion,
        StartQuest,
        ChangeDescription,
        UnlockChapter,
        Letter,
    }
}
