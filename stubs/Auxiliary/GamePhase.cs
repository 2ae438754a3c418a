// Stands in for GamePhase of the maker's helper library "Auxiliary": one screen or popup on Root's phase stack.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Auxiliary
{
    public class GamePhase
    {
        /// <summary>Set by Destruct; Root removes the phase after the frame.</summary>
        public bool Destructed { get; private set; }

        public virtual void Initialize(Game game)
        {
        }

        public virtual void Update(Game game, float elapsedSeconds)
        {
        }

        public virtual void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
        }

        public virtual void Destruct(Game game)
        {
            Destructed = true;
        }
    }
}
