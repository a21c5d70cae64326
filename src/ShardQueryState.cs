using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

sealed partial class Shard
{
    private sealed partial class QueryState
    {
        /// <summary>
        /// A shard's blast costs a buggy in the query box up to 40 health, less the further off it
        /// is (the box reaches 5 units each way).
        /// </summary>
        private const float Damage = 40.0f;

        /// <summary>
        /// Called by the world for each fixture in the blast's box; returns true to go on.
        /// </summary>
        public bool ReportFixture(Fixture fixture)
        {
            Buggy buggy = fixture.Body.UserData as Buggy;

            if (buggy != null)
            {
                Vector2 offset = fixture.Body.Position - Position;
                float distance = offset.Length();
                float strength = Damage * (1.0f - distance / 10.0f);

                buggy.ApplyImpact(distance > 0.0f ? offset / distance * strength : new Vector2(strength));
            }

            return true;
        }
    }
}
