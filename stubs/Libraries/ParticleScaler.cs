// Small working replacement of ParticleScaler: scales a particle system by a percentage through
// its transform.
using UnityEngine;

public static class ParticleScaler
{
    public static void Scale(ParticleSystem system, float percent)
    {
        if (system == null) return;
        system.transform.localScale = system.transform.localScale * (percent / 100f);
        system.startSize *= percent / 100f;
    }
}
