// Part of the stand-ins for cloud services (Google and the others the host plays), used by the tests and the
// example: the base class of every played service.
namespace ServiceStandIns
{
    /// <summary>
    /// One cloud service played by StandInHost. A new service is one class deriving from this one, with a public
    /// parameterless constructor: the host finds it, creates it fresh for every start and sends it every request
    /// whose first path segment is one of its Hosts.
    /// </summary>
    public abstract class StandInService
    {
        /// <summary>Held by the host while Handle runs; public members that touch the state take it too.</summary>
        internal readonly object Sync = new object();

        /// <summary>The real host names this service plays, e.g. "www.googleapis.com".</summary>
        public abstract string[] Hosts { get; }

        /// <summary>Answers one request. A request left unanswered gets 404 from the host.</summary>
        public abstract void Handle(StandInRequest request);
    }
}
