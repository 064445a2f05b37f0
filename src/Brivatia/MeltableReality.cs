/*
 * Tracks a Reality, Liquid or Solid state driven by the charge light on one collider, and signals
 * two groups of scene receivers. Blue light sets Liquid and sends 1 to the real-to-sediment
 * receivers and 0 to the liquid-to-solid ones. Red light turns Liquid into Solid and sends 1 to
 * liquid-to-solid. Once the state has been out of Reality for longer than timeInSediment, both
 * groups get 0 and the state returns to Reality.
 */
using UnityEngine;

#pragma warning disable 1591

namespace brivatia
{
    public class MeltableReality : MonoBehaviour
    {
        [Space, SerializeField, Tooltip ("How long to stay in sediment before springing back to fake reality, in seconds")] private float timeInSediment = 5;
        [SerializeField] private Collider lightReceptionCollider;
        [Space, SerializeField] private SceneCommunicatorReceiver[] realToSedimentReceivers;
        [SerializeField] private SceneCommunicatorReceiver[] liquidToSolidReceivers;

        private float realToSedimentValue;
        private float liquidToSolidValue;

        private ChargeLightValue chargeLightValue;

        private State currentState;

        private float stateTime = 0;

        private void Update ()
        {
            chargeLightValue = ChargeLightManager.GetLightValue (lightReceptionCollider).Stripped;

            switch (chargeLightValue.HighestValue)
            {
                case EntityComponentChargePower.Power.Blue:
                    currentState = State.Liquid;
                    // Blue resets the timer on every frame it is seen, so the return to Reality
                    // only starts counting once blue light stops.
                    stateTime = 0;

                    int length = realToSedimentReceivers.Length;
                    for (int i = 0; i < length; i++)
                        realToSedimentReceivers[i].OnReceive (1);

                    length = liquidToSolidReceivers.Length;
                    for (int i = 0; i < length; i++)
                        liquidToSolidReceivers[i].OnReceive (0);

                    break;
                case EntityComponentChargePower.Power.Red:
                    // Red only acts on Liquid, so red light while in Reality or already Solid
                    // changes nothing.
                    if (currentState == State.Liquid)
                    {
                        currentState = State.Solid;
                        stateTime = 0;

                        length = liquidToSolidReceivers.Length;
                        for (int i = 0; i < length; i++)
                            liquidToSolidReceivers[i].OnReceive (1);
                    }

                    break;
            }

            // This relies on enum order, where Liquid and Solid are both greater than Reality.
            // With timeInSediment 5, the reset fires on the first frame after stateTime passes 5
            // seconds.
            if (currentState > State.Reality && stateTime > timeInSediment)
            {
                currentState = State.Reality;
                stateTime = 0;

                int length = realToSedimentReceivers.Length;
                for (int i = 0; i < length; i++)
                    realToSedimentReceivers[i].OnReceive (0);

                length = liquidToSolidReceivers.Length;
                for (int i = 0; i < length; i++)
                    liquidToSolidReceivers[i].OnReceive (0);
            }

            stateTime += Time.deltaTime;
        }

        private enum State
        {
            Reality,
            Liquid,
            Solid
        }
    }
}
