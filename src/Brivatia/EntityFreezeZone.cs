/*
 * Each frame, freezes or unfreezes AI entities standing inside a zone while a charge interaction
 * is active. The interaction is resolved lazily and must hold a charge other than None. The action
 * then comes from the assigned ChargeLight's charge if there is one, otherwise from the
 * interaction's own: Red freezes, Blue unfreezes, and any other charge does nothing. The allow
 * flags can veto either action, and every tagged client inside the zone gets the command on its
 * cleaner-drone and stalker brain components.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
[AddComponentMenu("brivatia/Entity/EntityFreezeZone")]
public class EntityFreezeZone : MonoBehaviour
{
    [Header("Who we can apply this to?")]
    public AssetTagID clients;

    [Header("Zone is where entity needs to be to get affected by charge")]
    public ZoneBase zone;

    [Header("Interaction where charge will come from")]
    public Object interaction;

    public ChargeLight chargeLight;

    [Header("What powers are allowed to be used?")]
    public bool allowFreezing = true;
    public bool allowUnfreezing = true;

    CharacterItemInteractionBase _interaction;

    void Update()
    {
        // Skips frames where time does not advance, such as when timeScale is 0.
        if (Time.deltaTime == 0.0f)
            return;

		if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            return;

        // Resolution is retried every frame until it yields an interaction; a destroyed
        // interaction compares equal to null and is resolved again.
        if (_interaction == null)
        {
			_interaction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(interaction);
        }

        if (!_interaction)
            return;

		// The interaction's charge gates the zone even when chargeLight picks the action.
		if (this._interaction.CurrentCharge == EntityComponentChargePower.Power.None)
            return;

		if (!this.zone || !this.zone.gameObject.activeSelf)
            return;

        eAction action = eAction.None;

        if (chargeLight)
        {
			if (chargeLight.currentCharge == EntityComponentChargePower.Power.Red)
                action = eAction.Freeze;
			else if (chargeLight.currentCharge == EntityComponentChargePower.Power.Blue)
                action = eAction.Unfreeze;
        }
        else
        {
			if (this._interaction.CurrentCharge == EntityComponentChargePower.Power.Red)
                action = eAction.Freeze;
			else if (this._interaction.CurrentCharge == EntityComponentChargePower.Power.Blue)
                action = eAction.Unfreeze;
        }

        if (action == eAction.None)
            return;

        if (!this.allowFreezing && action == eAction.Freeze)
            return;

        if (!this.allowUnfreezing && action == eAction.Unfreeze)
            return;

        // Clients are looked up by tag on every frame that reaches this point.
        List<EntityBase> clientEntities = this.FindClients();

        for (int i = 0; i < clientEntities.Count; ++i)
        {
            if (!clientEntities[i])
                continue;

            if (this.zone.IsInside(clientEntities[i].WorldPosition))
            {
                this.TryDoAction(clientEntities[i], action);
            }
        }
    }

    enum eAction
    {
        None,
        Freeze,
        Unfreeze
    }

    List<EntityBase> FindClients()
    {
		return AppManagerSomerville.singleton.gameStatus.entityManager.FindEntities(this.clients);
    }

    void TryDoAction(EntityBase entity, eAction action)
    {
        if (action == eAction.None)
            return;
    
        EntityComponentAICleanerDroneBrain cleanerBrain = entity.GetEntityComponent<EntityComponentAICleanerDroneBrain>();
        // An entity with both brain components gets the command on both.
        if (cleanerBrain)
		    cleanerBrain.OnExternalFreezeCommand(action == eAction.Freeze);

        EntityComponentAIStalkerBrain stalkerBrain = entity.GetEntityComponent<EntityComponentAIStalkerBrain>();
        if (stalkerBrain)
            stalkerBrain.OnExternalFreezeCommand(action == eAction.Freeze);
    }
}
}
