/*
 * Receives pushes over .NET remoting. HandleToClient is one-way, so the caller does not wait; it
 * raises OnHostToClient with the CommsInfo and identifier it was given, and the lease override
 * keeps the object from expiring.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;

namespace ServerClient
{
    public delegate void delCommsInfoId(CommsInfo info, string Identifier);
    
    //remoting leirasa
    public class CallbackSink : MarshalByRefObject
    {
        public event delCommsInfoId OnHostToClient;

        //feluliratva, a lease ideje 0, igy a remoting objektum nem jar le
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == LeaseState.Initial)
            {
                // A zero initial lease time gives the object an infinite lifetime, so callbacks
                // keep arriving however long it sits idle.
                lease.InitialLeaseTime = TimeSpan.Zero;
            }
            return lease;
        }

        //konstruktor
        public CallbackSink()
        {
        }

        [OneWay]
        public void HandleToClient(CommsInfo info, string Identifier)
        {
            if (this.OnHostToClient != null)
                this.OnHostToClient(info, Identifier);
        }
    }
}
