/*
 * Names game functions, ranging from buttons such as End Turn and Lore to queue actions and
 * ChaosWaves.
 */
namespace PrincessCivilization
{
    public enum Function
    {
        RandomEventsHappening,
        LoreButton,
        FeatsButton,
        HighVirtuesButton,
        EndTurnButton,
        EnqueueCultivation,
        EnqueueConstruction,
        EnqueueBonusCard,
        ExportElement,
        ProduceExplorer,
        RemoveFromQueue,
        WesternEquestriaReachable,
        SouthwesternEquestriaReachable,
        ChaosWaves,
    }
}
