/*
 * Holds the salvo's numbers and strike layout, plus the hold-to-aim, release-to-fire state machine
 * that Targeting steps once per fixed tick.
 */
using System;
namespace UESOrbitalBombardment
{
    internal sealed class AimGate
    {
        internal bool Aiming { get; private set; }
        internal bool Fire { get; private set; }
        /// <summary>
        /// Fire is true only on the tick the button is released while aiming, and only if the point
        /// is valid then. Not ready or cancel closes aim without firing.
        /// </summary>
        internal void Step(bool ready, bool pressed, bool held, bool valid, bool cancel)
        {
            Fire = false;
            if (!ready || cancel) { Aiming = false; return; }
            if (pressed && held) Aiming = true;
            if (Aiming && !held)
            {
                Fire = valid;
                Aiming = false;
            }
        }
    }

    internal static class Rules
    {
        internal const int StrikeCount = 12;
        internal const float Radius = 24f, StrikeRadius = 7f, Duration = 5.5f, Cooldown = 120f, DamageCoefficient = 12f, MaxRange = 200f, DropWeight = .1f;
        internal static void Offset(int index, double rotation, out float x, out float z)
        {
            if (index < 0 || index >= StrikeCount) throw new ArgumentOutOfRangeException(nameof(index));
            // Strike 0 hits the center and strikes 1 and 2 sit 4m out. The rest spread from about
            // 4.0m (index 3: 17 × sqrt(0.5/9)) to about 16.5m (index 11: 17 × sqrt(8.5/9)).
            double ring = index == 0 ? 0d : index < 3 ? 4d : 17d * Math.Sqrt((index - 2.5d) / 9d);
            // Each strike's angle is about 2.4 radians past the previous one's.
            double angle = rotation + index * 2.399963229728653d;
            x = (float)(Math.Cos(angle) * ring);
            z = (float)(Math.Sin(angle) * ring);
        }
        /// <summary>
        /// Launches are spread evenly from 0 to Duration: index 1 at 0.5s, index 11 at 5.5s.
        /// </summary>
        internal static float LaunchTime(int index) { return Duration * index / (StrikeCount - 1); }
    }
}
