// Stand-in for the host game's StunGrenadeItem: used, its pin is pulled and whether it will go off
// is rolled against chanceToExplode; TimeToExplode seconds later it explodes (sound, flash object,
// and a damaging shockwave when spawnDamagingShockwave is set) or stays a dud.
using System.Runtime.CompilerServices;
using UnityEngine;

public class StunGrenadeItem : GrabbableObject
{
    public float TimeToExplode = 2.25f;
    public float chanceToExplode = 100f;
    public bool spawnDamagingShockwave;
    public AudioClip explodeSFX;
    public GameObject stunGrenadeExplosion;
    public AudioSource itemAudio;

    public bool pinPulled;
    public bool hasExploded;
    private bool explodeOnThrow;
    private float explodeTimer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Start()
    {
        base.Start();
        if (itemAudio == null) itemAudio = GetComponent<AudioSource>();
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        base.ItemActivate(used, buttonDown);
        if (!buttonDown || pinPulled) return;
        pinPulled = true;
        explodeOnThrow = Random.Range(0f, 100f) < chanceToExplode;
        explodeTimer = 0f;
    }

    public override void Update()
    {
        base.Update();
        if (!pinPulled || hasExploded) return;
        explodeTimer += Time.deltaTime;
        if (explodeTimer >= TimeToExplode) ExplodeStunGrenade();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExplodeStunGrenade()
    {
        if (hasExploded) return;
        if (chanceToExplode < 100f && !explodeOnThrow)
        {
            // A dud: the pin stays pulled and nothing happens.
            pinPulled = false;
            return;
        }
        hasExploded = true;
        if (itemAudio != null && explodeSFX != null) itemAudio.PlayOneShot(explodeSFX);
        if (stunGrenadeExplosion != null)
        {
            GameObject flash = Instantiate(stunGrenadeExplosion, transform.position, Quaternion.identity);
            Destroy(flash, 5f);
        }
        if (spawnDamagingShockwave)
            Landmine.SpawnExplosion(transform.position + Vector3.up * 0.2f, false, 0.5f, 3f);
    }
}
