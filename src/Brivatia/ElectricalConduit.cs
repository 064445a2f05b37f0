/*
 * Models one node in a network of conduits. Duplex links are added on both ends and carry mains
 * power: a breadth-first search over them marks every conduit reached as powered if any one of
 * them is an active power source. Simplex links are one-way and copy this conduit's blue and red
 * charge flags onto each conduit reachable along them. Links added at runtime are temporary unless
 * flagged permanent, and only temporary links can be removed through TryRemoveConnection. Receiver
 * data switches a power source on or off according to activationStyle and triggers a recompute,
 * and advanced enablers are told the results.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class ElectricalConduit : MonoBehaviour
    {

        /// <summary>
        /// A power source counts as active only when it has no receiver, or when its receiver has
        /// activated it.
        /// </summary>
        [Header("Does this give out power - e.g. like a mains power socket")]
        public bool isPowerSource;

        /// <summary>
        /// If left empty, OnValidate fills it from a component found on this object or its
        /// children.
        /// </summary>
        [Header("If we are activated by receiver set it here")]
        public SceneCommunicatorReceiverElectricalConduit receiver;

        /// <summary>
        /// DisabledByDefault is on exactly while the last value received was 1; any other value
        /// turns it off. IgnoreMiddleValues switches off only on exactly 0 and on only on exactly
        /// 1, so the sequence 1 then 0.5 stays on.
        /// </summary>
        public enum ActivationStyle
        {
            DisabledByDefault,
            // if disabled by default, we wait for high state to say we are On,
            // if received low signal its not On this time either
            IgnoreMiddleValues,
            // if ignore just look for any change between on/off
            // e.g. middle values or just toggle external switch to turn on
        }
        [ConditionalHide("receiver", ConditionalHideAttribute.Comparer.IsNotNull)]
        public ActivationStyle activationStyle;
        /// <summary>
        /// Once the receiver has activated this conduit, OnReceivedData ignores every later value.
        /// </summary>
        public bool onceTurnedOnStayOnForever;

        /// <summary>
        /// Subsets of the link lists that were added at runtime without isPermanentConnection.
        /// Links set in the inspector, or added as permanent, are never in them and so cannot be
        /// removed.
        /// </summary>
        private List<ElectricalConduit> temporaryDuplexConnections = new();
        private List<ElectricalConduit> temporarySimplexConnections = new();
        [Header("Here we define our electical connections")]
        public List<ElectricalConduit> duplexConnections;

        [Header("Does charge (blue/red) flow from here to somewhere else?")]
        public List<ElectricalConduit> simplexConnections;

        [Header("Sometimes you might want to delay a charge")]
        public float delayChargeFromThisConduit;

        [Space]
        [SerializeField]
        private ElectricalConduitAdvancedEnabler advancedEnabler = null;

        /// <summary>
        /// Written by UpdateNetworkMainsPowerStatus of whichever conduit in the duplex group
        /// recomputes, not only by this conduit.
        /// </summary>
        public bool isConnectedToLivePowerSource { get; protected set; } = false;

        // only set for simplex connections on in the direction of travel          
        
        public bool isConnectedToChargeBlue { get; set; } = false;
        public bool isConnectedToChargeRed { get; set; } = false;

        private void OnValidate() {
            if(receiver == null) {
                var found = GetComponentInChildren<SceneCommunicatorReceiverElectricalConduit>();
                if(found) {
                    this.receiver = found;
                }
            }
        }

        /// <summary>
        /// Starts at -1, so that a first value of 0 or 1 always counts as a change. Repeating the
        /// same value causes no recompute.
        /// </summary>
        float lastDataReceived = -1;
        private bool activatedFromReceiver = false;
        public virtual void OnReceivedData(float value)
        {
            if (onceTurnedOnStayOnForever && activatedFromReceiver)
            {
                return;
            }

            if (lastDataReceived != value)
            {
                lastDataReceived = value;
                switch (activationStyle)
                {
                    case ActivationStyle.DisabledByDefault:
                        this.activatedFromReceiver = (value == 1);
                        break;
                    case ActivationStyle.IgnoreMiddleValues:
                        if (activatedFromReceiver && value == 0)
                        {
                            activatedFromReceiver = false;
                        }
                        else if (!activatedFromReceiver && value == 1)
                        {
                            activatedFromReceiver = true;
                        }
                        break;
                    default:
                        break;
                }

                UpdateNetworkPowerAndChargeStatus();
            }
        }

        /// <summary>
        /// Checks only this conduit. Network-wide power is decided in
        /// UpdateNetworkMainsPowerStatus.
        /// </summary>
        protected bool IsActiveMainPowerSource
        {
            get
            {
                if (isPowerSource)
                {
                    // do we have a receiver, or are receiver activated?
                    if (receiver == null || activatedFromReceiver)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Applies both link kinds to the same target. The duplex half adds the link on both ends
        /// and recomputes the network; the simplex half adds it on this end only.
        /// </summary>
        public void SetConnection(bool connected, ElectricalConduit target, bool isPermanentConnection = false) {
            this.SetSimplexConnection(connected, target, isPermanentConnection);
            this.SetDuplexConnection(connected, target, isPermanentConnection);
        }
        /// <summary>
        /// Only this side's list is checked before adding, and the reverse link is then added to
        /// the target unconditionally. When removing, the target is asked to drop its reverse link
        /// only if this side removed a temporary duplex link.
        /// </summary>
        void SetDuplexConnection(bool connected, ElectricalConduit target, bool isPermanentConnection = false)
        {
            if (connected)
            {
                // add to list if not already exist
                if(!duplexConnections.Contains(target))
                {
                    duplexConnections.Add(target);
                    target.duplexConnections.Add(this);

                    if (!isPermanentConnection) {
                        this.temporaryDuplexConnections.Add(target);
                        target.temporaryDuplexConnections.Add(this);
                    }

                    UpdateNetworkPowerAndChargeStatus();
                }
            }
            else
            {
                if(TryRemoveConnection(target))
                    target.TryRemoveConnection(this);
            }
        }

        /// <summary>
        /// Adding a simplex link does not recompute charge by itself.
        /// </summary>
        void SetSimplexConnection(bool connected, ElectricalConduit target, bool isPermanentConnection = false) {
            if (connected) {
                // add to list if not already exist
                if(!simplexConnections.Contains(target))
                {
                    simplexConnections.Add(target);
                    if(!isPermanentConnection) {
                        this.temporarySimplexConnections.Add(target);
                    }
                }
            }
            else {
                if(TryRemoveConnection(target))
                    target.TryRemoveConnection(this);
            }
        }
        /// <summary>
        /// For a temporary simplex link, it removes the link, clears the target's charge flags and
        /// pushes that cleared state downstream from the target. For a temporary duplex link, it
        /// removes the link on this side only and recomputes. It returns true only in the duplex
        /// case.
        /// </summary>
        public bool TryRemoveConnection(ElectricalConduit target)
        {
            if (temporarySimplexConnections.Contains(target)) {
                simplexConnections.Remove(target);
                temporarySimplexConnections.Remove(target);
                target.isConnectedToChargeBlue = false;
                target.isConnectedToChargeRed = false;
                target.UpdateNetworkChargeStatus();
            }

            if (temporaryDuplexConnections.Contains(target))
            {
                duplexConnections.Remove(target);
                temporaryDuplexConnections.Remove(target);
                UpdateNetworkPowerAndChargeStatus();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Breadth-first search from this conduit over duplex links. The result starts with this
        /// conduit, null entries are skipped, and the Contains checks keep each conduit once so
        /// that cycles end. For example, links A–B, B–C and C–A searched from A give [A, B, C].
        /// </summary>
        List<ElectricalConduit> FindAllDuplexConnections()
        {
            var list = new List<ElectricalConduit>();
            var toExplore = new List<ElectricalConduit>() { this };
            while (toExplore.Count > 0)
            {
                var first = toExplore[0];
                toExplore.RemoveAt(0);
                list.Add(first);
                for (int i = 0; i < first.duplexConnections.Count; i++)
                {
                    var path = first.duplexConnections[i];
                    if (path && !list.Contains(path) && !toExplore.Contains(path))
                    {
                        toExplore.Add(path);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Starts from this conduit and follows links in their own direction only, so conduits
        /// upstream of this one are not included.
        /// </summary>
        public List<ElectricalConduit> FindAllSimplexConnections()
        {// same as above but test simplex
            var list = new List<ElectricalConduit>();
            var toExplore = new List<ElectricalConduit>() { this };
            while (toExplore.Count > 0)
            {
                var first = toExplore[0];
                toExplore.RemoveAt(0);
                list.Add(first);
                for (int i = 0; i < first.simplexConnections.Count; i++)
                {
                    var path = first.simplexConnections[i];
                    if (path && !list.Contains(path) && !toExplore.Contains(path))
                    {
                        toExplore.Add(path);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Checks direct links only, not conduits reachable through other conduits.
        /// </summary>
        public bool IsConnectedTo(ElectricalConduit connection)
        {
            return duplexConnections.Contains(connection) || simplexConnections.Contains(connection);
        }

        /// <summary>
        /// Power is recomputed before charge.
        /// </summary>
        public void UpdateNetworkPowerAndChargeStatus()
        {
            UpdateNetworkMainsPowerStatus();
            UpdateNetworkChargeStatus();
        }

        private void UpdateNetworkMainsPowerStatus()
        {
            // The local name hides the field; it holds every conduit in the duplex group, this
            // conduit included.
            var duplexConnections = FindAllDuplexConnections();

            bool isPowered = false;
            foreach (var conduit in duplexConnections)
            {
                if (conduit.IsActiveMainPowerSource)
                {
                    isPowered = true;
                    break;
                }
            }

            // Every conduit in the group gets the same powered value, and each one's advanced
            // enabler is told of it.
            for (int i = 0; i < duplexConnections.Count; i++) {
                var conduit = duplexConnections[i];
                conduit.isConnectedToLivePowerSource = isPowered;
                if(conduit.advancedEnabler)
                    conduit.advancedEnabler.DoActivation(isPowered);
            }

            if (advancedEnabler) {
                advancedEnabler.DoActivation(isPowered);
            }
        }

        /// <summary>
        /// Copies this conduit's charge flags onto each conduit reachable along simplex links, this
        /// one included. Only this conduit's own enabler is notified of the charge.
        /// </summary>
        private void UpdateNetworkChargeStatus() {
            var simplexConnections = FindAllSimplexConnections();
            for (int i = 0; i < simplexConnections.Count; i++) {
                var next = simplexConnections[i];
                next.isConnectedToChargeBlue = isConnectedToChargeBlue;
                next.isConnectedToChargeRed = isConnectedToChargeRed;
            }

            if (advancedEnabler) {
                advancedEnabler.DoChargeActivation(isConnectedToChargeBlue, isConnectedToChargeRed);
            }
        }
    }
}
