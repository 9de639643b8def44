// Stand-in for Unity Services' sign-in and relay (not rebuilt): no service is asked; IDs and join codes are made here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new();
        public event Action SignedIn;
        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            PlayerId = Guid.NewGuid().ToString("N");
            SignedIn?.Invoke();
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation { public Guid AllocationId = Guid.NewGuid(); }
    public class JoinAllocation { public Guid AllocationId = Guid.NewGuid(); }
}

namespace Unity.Services.Relay
{
    public class RelayService
    {
        public static RelayService Instance { get; } = new();
        const string CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        readonly HashSet<string> joinCodes = new();

        /// <summary>
        /// maxConnections is ignored here, whereas the real relay checks it and caps the
        /// allocation's connections.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections) => Task.FromResult(new Allocation());

        /// <summary>
        /// The allocation ID is ignored too: the code is random and tied to no allocation.
        /// </summary>
        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            var code = new string(Enumerable.Range(0, 6).Select(_ => CodeLetters[Random.Shared.Next(CodeLetters.Length)]).ToArray());
            joinCodes.Add(code);
            return Task.FromResult(code);
        }

        // Only a code that a host here was given is taken; the relay refuses any other.
        public Task<JoinAllocation> JoinAllocationAsync(string joinCode) => joinCodes.Contains(joinCode)
            ? Task.FromResult(new JoinAllocation())
            : Task.FromException<JoinAllocation>(new ArgumentException("No allocation has the join code " + joinCode));
    }
}

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        public Guid AllocationId;
        public string ConnectionType;
        public RelayServerData(Allocation allocation, string connectionType) { AllocationId = allocation.AllocationId; ConnectionType = connectionType; }
        public RelayServerData(JoinAllocation allocation, string connectionType) { AllocationId = allocation.AllocationId; ConnectionType = connectionType; }
    }
}
