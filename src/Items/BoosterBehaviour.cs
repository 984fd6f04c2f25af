/*
 * Makes a held jetpack that pushes its holder while active and burns fuel in proportion to thrust.
 * Only the owner client computes power, force and fuel each frame and adds the force to the
 * holder's externalForces. Turning on, turning off and exploding go through server RPCs, which
 * check the broken and fuel fields and then broadcast. Each client then sets active or broken,
 * adjusts the holder's jetpack control flags and plays or stops the audio. Hitting the ground
 * while active, or being dropped by a dead holder while flying, makes it explode and leaves it
 * broken.
 */
using LCGarriDor.AssetLoader;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

public class BoosterBehaviour : GrabbableObject
{
    public float fuel = 100f;
    private readonly float acceleration = 10f;
    private AudioSource audioSource;
    private Vector3 force = Vector3.zero;
    public bool active;
    public bool broken;
    public float power = 1f;

    public override void Start()
    {
        base.Start();
        audioSource = GetComponent<AudioSource>();
        audioSource.loop = true;
    }

    public override void Update()
    {
        base.Update();
        if (!IsOwner) return;
        if (fuel <= 0)
        {
            // With no fuel, it sends only one shutdown request, while it is still active.
            if (!active) return;
            ActivateBoosterServerRpc(false);
        }
        else
        {
            if (playerHeldBy == null) return;
            if (active)
            {
                // Power climbs 10 per second, clamped to 1–100, so after 0.5 s of thrust from rest
                // it is about 6. The reset to 0 below becomes 1 on the first active frame.
                power = Mathf.Clamp(power + Time.deltaTime * acceleration, 1f, 100f);
                force = Vector3.Lerp(force, playerHeldBy.transform.up * power, Time.deltaTime * acceleration);
                // Fuel drains at power/5 per second, so at full power 100 fuel lasts about 5
                // seconds.
                fuel -= Time.deltaTime * (power / 5);
            }
            else
            {
                power = 0;
                force = Vector3.zero;
            }

            // Kills the holder when the thrust is driving them into a surface. The ray runs along
            // the force and must hit within 4 units, and the force's magnitude must exceed the hit
            // distance by more than 50. For example, magnitude 53 at distance 2 gives 51, which
            // kills.
            if (!playerHeldBy.isPlayerDead && Physics.Raycast(playerHeldBy.transform.position, force,
                                                              out var raycastHit, 25f,
                                                              StartOfRound.Instance.allPlayersCollideWithMask,
                                                              QueryTriggerInteraction.Ignore) &&
                force.magnitude - raycastHit.distance > 50f && raycastHit.distance < 4f)
                playerHeldBy.KillPlayer(force, true, CauseOfDeath.Inertia);
            playerHeldBy.externalForces += force;
        }
    }

    public override void OnHitGround()
    {
        base.OnHitGround();
        if (!active) return;
        ActivateBoosterServerRpc(false);
        audioSource.Stop();
        ExplodeBoosterServerRpc();
    }

    public override void DiscardItem()
    {
        // If the holder died while flying an intact jetpack, dropping it shuts it off and explodes
        // it.
        if (IsOwner && playerHeldBy.isPlayerDead && !broken && playerHeldBy.jetpackControls)
        {
            ActivateBoosterServerRpc(false);
            ExplodeBoosterServerRpc();
        }

        if (playerHeldBy.jetpackControls)
            playerHeldBy.disablingJetpackControls = true;

        base.DiscardItem();
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        if (!IsOwner || !buttonDown || !enabled || !StartOfRound.Instance.shipHasLanded) return;
        if (broken)
            UseBrokenServerRpc();
        else
            ActivateBoosterServerRpc(true);
    }

    #region RPC

    [ServerRpc(RequireOwnership = false)]
    public void ActivateBoosterServerRpc(bool activate)
    {
        if (broken) return;
        // The server refuses activation when the tank is empty, so clients receive false instead.
        if (fuel <= 0)
            activate = false;

        ActivateBoosterClientRpc(activate);
    }

    [ClientRpc]
    public void ActivateBoosterClientRpc(bool activate)
    {
        active = activate;
        // Jetpack controls are released whenever thrust is off.
        if (playerHeldBy != null) playerHeldBy.disablingJetpackControls = !active;
        if (!active)
        {
            audioSource.Stop();
        }
        else
        {
            playerHeldBy.jetpackControls = true;
            playerHeldBy.syncFullRotation = playerHeldBy.transform.eulerAngles;
            audioSource.PlayOneShot(Assets.JetPackThrustStart);
            audioSource.Play();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void ExplodeBoosterServerRpc()
    {
        // The explosion happens once, because exploding sets broken and empties the fuel.
        if (broken || fuel <= 0) return;

        ExplodeBoosterClientRpc();
    }

    [ClientRpc]
    public void ExplodeBoosterClientRpc()
    {
        broken = true;
        fuel = 0f;
        audioSource.Stop();
        // Integer division cuts the scrap value to a fifth, so 100 becomes 20 and 4 becomes 0.
        SetScrapValue(scrapValue / 5);
        Landmine.SpawnExplosion(transform.position, true, 2f, 5f, 50, 5f);
    }

    [ServerRpc(RequireOwnership = false)]
    public void UseBrokenServerRpc()
    {
        UseBrokenClientRpc();
    }

    [ClientRpc]
    public void UseBrokenClientRpc()
    {
        audioSource.PlayOneShot(Assets.JetpackBroken);
    }

    #endregion
}
