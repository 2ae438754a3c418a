/*
 * Identifies each cinematic: the prologue, two chapter intros, the ending and one more.
 */
namespace PrincessCivilization
{
    enum CinematicID
    {
        Prologue,
        Chapter2Intro,
        Chapter3Intro,
        Ending,
        AndChaosWillCome,
    }
}
