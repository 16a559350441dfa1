/*
 * Holds four boolean switches, all true by default, in one options object.
 */
using UnityEngine;

public class ParticleScalerOptions
{
    public bool shape = true;
    public bool velocity = true;
    public bool clampVelocity = true;
    public bool force = true;
}
