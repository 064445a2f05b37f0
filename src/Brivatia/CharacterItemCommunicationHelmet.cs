/*
 * Drives the helmet visor and relays input combos. Each frame it mirrors the owner's charge power
 * as a visor material and watches the combo manager's valid combos. A recently seen combo is
 * passed to PROTO_CommunicationManager.SendCombo once comboWindow seconds pass with no further
 * charge change. lifeTime is a local clock advanced at the end of OnUpdate, and lastInput and
 * comboTime are stamps on that clock. OnInitialise must run first, since it fetches the charge
 * component and the combo manager.
 */
using UnityEngine;
using UnityEngine.Playables;
using Cinemachine;

namespace brivatia
{
public class CharacterItemCommunicationHelmet : CharacterItemBase
{
    [Header("Visuals")]
    [SerializeField] Renderer visor;
    [Space]
    [SerializeField] Material defaultMat;
    [SerializeField] Material blueMat;
    [SerializeField] Material redMat;
    [SerializeField] Material purpleMat;

    [Space]
    [SerializeField] ParticleSystem comboFeedback;
    
    GameInputComboManager comboManager;
    EntityComponentChargePower chargePower;

    EntityComponentChargePower.Power currentCharge;
    GameInputCombo lastCombo;

    double lastInput;
    double lifeTime;
    double comboTime;
    
    const float comboWindow = 0.2f;

    public override void OnInitialise(EntityComponentItemController _owner) {
        base.OnInitialise(_owner);
        
        chargePower = owner.GetOwner().GetEntityComponent<EntityComponentChargePower>();
        comboManager = AppManagerSomerville.singleton.inputControllerManager.comboManager;
    }
 
    public override void OnUpdate(float elapsed) {
        // An owner without a charge power component leaves the helmet inert.
        if (chargePower == null) {
            return;
        }
        
        if (chargePower.currentPower != currentCharge) {
            currentCharge = chargePower.currentPower;
            switch (currentCharge) {
                case EntityComponentChargePower.Power.None:
                    visor.sharedMaterial = defaultMat;
                    break;
                case EntityComponentChargePower.Power.Blue:
                    visor.sharedMaterial = blueMat;
                    break;
                case EntityComponentChargePower.Power.Red:
                    visor.sharedMaterial = redMat;
                    break;
                case EntityComponentChargePower.Power.Purple:
                    visor.sharedMaterial = purpleMat;
                    break;
            }

            // A charge change restarts the quiet period, holding back any pending combo.
            lastInput = lifeTime;
        }

        foreach (GameInputCombo combo in comboManager.validCombos) {
            // Detection is refreshed every frame the combo stays active, which pushes comboTime
            // forward.
            if (combo.IsActivated(false)) {
                lastCombo = combo;
                comboTime = lifeTime;
            }
        }

        // Expiry runs before sending, so a combo goes out only if it was last seen after the last
        // charge change. For example, with no charge change since startup, a combo detected at
        // lifeTime 5 is sent in that same frame.
        if (lifeTime > comboTime + comboWindow) {
            lastCombo = null;
        }

        if (lifeTime > lastInput + comboWindow) {
            if (lastCombo) {
                PROTO_CommunicationManager.SendCombo(lastCombo, transform);
                lastCombo = null;
            }
        }
        
        // Advanced last, so the stamps taken this frame use the time before this frame's elapsed.
        lifeTime += elapsed;
    }
}
}
