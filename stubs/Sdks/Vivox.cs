// Stand-in for the Vivox voice SDK (VivoxUnity): no voice service or audio. A login and a channel join are
// accepted; their completions, state changes and the self participant are delivered from Client.RunOnce().
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

namespace VivoxUnity
{
    public enum LoginState { LoggedOut, LoggingIn, LoggedIn }
    public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }
    public enum ChannelType { NonPositional, Positional }
    public enum AudioFadeModel { InverseByDistance }
    public enum SubscriptionMode { Accept }
    public enum TransmitPolicy { No, Yes }

    public class AccountId
    {
        /// <summary>
        /// Issuer and domain are dropped and only the name is kept. In Vivox an account id carries
        /// all three.
        /// </summary>
        public AccountId(string issuer, string name, string domain) { Name = name; }
        public string Name { get; }
    }

    public class Channel3DProperties
    {
        public Channel3DProperties(int audibleDistance, int conversationalDistance, float audioFadeIntensityByDistance, AudioFadeModel audioFadeModel) { }
    }

    public class ChannelId
    {
        public ChannelId(string issuer, string name, string domain, ChannelType type = ChannelType.NonPositional, Channel3DProperties properties = null) { Name = name; }
        public string Name { get; }
        public override string ToString() { return Name; }
    }

    public class KeyEventArg<T> : EventArgs
    {
        public KeyEventArg(T key) { Key = key; }
        public T Key { get; }
    }

    public class ValueEventArg<TKey, TValue> : EventArgs
    {
        public TValue Value { get; set; }
        public string PropertyName { get; set; }
    }

    public interface IReadOnlyDictionary<TKey, TValue> : IEnumerable<TValue>
    {
        TValue this[TKey key] { get; }
        event EventHandler<KeyEventArg<TKey>> AfterKeyAdded;
        event EventHandler<KeyEventArg<TKey>> BeforeKeyRemoved;
        event EventHandler<ValueEventArg<TKey, TValue>> AfterValueUpdated;
    }

    public interface IParticipant
    {
        AccountId Account { get; }
        IChannelSession ParentChannelSession { get; }
        bool IsSelf { get; }
        bool LocalMute { get; set; }
    }

    public interface IChannelSession : INotifyPropertyChanged
    {
        ChannelId Key { get; }
        ChannelId Channel { get; }
        ConnectionState AudioState { get; }
        bool IsTransmittingSession { get; set; }
        IReadOnlyDictionary<string, IParticipant> Participants { get; }
        string GetConnectToken(string tokenSigningKey, TimeSpan tokenExpirationDuration);
        IAsyncResult BeginConnect(bool connectAudio, bool connectText, TransmitPolicy transmitPolicy, string accessToken, AsyncCallback callback);
        void EndConnect(IAsyncResult result);
        void Set3DPosition(Vector3 speakerPos, Vector3 listenerPos, Vector3 listenerAtOrient, Vector3 listenerUpOrient);
    }

    public interface ILoginSession : INotifyPropertyChanged
    {
        LoginState State { get; }
        string GetLoginToken(string tokenSigningKey, TimeSpan tokenExpirationDuration);
        IAsyncResult BeginLogin(Uri server, string accessToken, SubscriptionMode subscriptionMode, IEnumerable<AccountId> presenceSubscriptions, IEnumerable<AccountId> blockedPresenceSubscriptions, IEnumerable<AccountId> allowedPresenceSubscriptions, AsyncCallback callback);
        void EndLogin(IAsyncResult result);
        IChannelSession GetChannelSession(ChannelId channelId);
    }

    public interface IAudioDevices
    {
        int VolumeAdjustment { get; set; }
    }

    public class AsyncResult<T> : IAsyncResult
    {
        private readonly AsyncCallback callback;
        private T result;
        private Exception exception;

        public AsyncResult(AsyncCallback callback) { this.callback = callback; }

        public T Result { get { if (exception != null) throw exception; return result; } }
        public bool IsCompleted { get; private set; }
        public object AsyncState { get { return null; } }
        /// <summary>
        /// A null wait handle means callers cannot block on the result. Completion shows only
        /// through IsCompleted or the callback, unlike Vivox's results, which supply a handle.
        /// </summary>
        public System.Threading.WaitHandle AsyncWaitHandle { get { return null; } }
        public bool CompletedSynchronously { get { return false; } }

        public void SetComplete(T value) { result = value; Complete(); }
        public void SetComplete(Exception e) { exception = e; Complete(); }

        private void Complete()
        {
            IsCompleted = true;
            callback?.Invoke(this);
        }
    }

    public class Client
    {
        private static readonly Queue<Action> pending = new Queue<Action>();
        private readonly Dictionary<string, LoginSession> logins = new Dictionary<string, LoginSession>();

        public IAudioDevices AudioOutputDevices { get; } = new AudioDevices();

        public void Initialize() { }

        public void Uninitialize()
        {
            lock (pending) pending.Clear();
            logins.Clear();
        }

        public ILoginSession GetLoginSession(AccountId accountId)
        {
            if (!logins.TryGetValue(accountId.Name, out LoginSession session))
                logins[accountId.Name] = session = new LoginSession(accountId);
            return session;
        }

        /// <summary>Runs the queued service work; callbacks and events are raised from here.</summary>
        public static void RunOnce()
        {
            while (true)
            {
                Action work;
                lock (pending) { if (pending.Count == 0) return; work = pending.Dequeue(); }
                work();
            }
        }

        internal static void Post(Action work) { lock (pending) pending.Enqueue(work); }

        private class AudioDevices : IAudioDevices
        {
            public int VolumeAdjustment { get; set; }
        }
    }

    internal abstract class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Changed(string name) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
    }

    internal class LoginSession : Notifier, ILoginSession
    {
        private readonly Dictionary<string, ChannelSession> channels = new Dictionary<string, ChannelSession>();

        public LoginSession(AccountId account) { Account = account; }

        public AccountId Account { get; }
        public LoginState State { get; private set; }

        /// <summary>
        /// The signing key is ignored here. The token is just the account name, a colon and the
        /// expiry as UTC ticks, whereas Vivox signs the token with the given key.
        /// </summary>
        public string GetLoginToken(string tokenSigningKey, TimeSpan tokenExpirationDuration) { return Token(Account.Name, tokenExpirationDuration); }

        /// <summary>
        /// Server, access token and subscription lists are ignored and the login never fails. In
        /// Vivox, these are sent to the voice service, which can reject them.
        /// </summary>
        public IAsyncResult BeginLogin(Uri server, string accessToken, SubscriptionMode subscriptionMode, IEnumerable<AccountId> presenceSubscriptions, IEnumerable<AccountId> blockedPresenceSubscriptions, IEnumerable<AccountId> allowedPresenceSubscriptions, AsyncCallback callback)
        {
            var result = new AsyncResult<bool>(callback);
            State = LoginState.LoggingIn;
            Changed(nameof(State));
            Client.Post(() =>
            {
                State = LoginState.LoggedIn;
                Changed(nameof(State));
                result.SetComplete(true);
            });
            return result;
        }

        public void EndLogin(IAsyncResult result) { _ = ((AsyncResult<bool>)result).Result; }

        public IChannelSession GetChannelSession(ChannelId channelId)
        {
            if (!channels.TryGetValue(channelId.Name, out ChannelSession session))
                channels[channelId.Name] = session = new ChannelSession(this, channelId);
            return session;
        }

        internal static string Token(string subject, TimeSpan expiration) { return subject + ":" + DateTime.UtcNow.Add(expiration).Ticks; }
    }

    internal class ChannelSession : Notifier, IChannelSession
    {
        private readonly LoginSession login;
        private readonly Participants participants = new Participants();

        public ChannelSession(LoginSession login, ChannelId channel) { this.login = login; Key = channel; }

        public ChannelId Key { get; }
        public ChannelId Channel { get { return Key; } }
        public ConnectionState AudioState { get; private set; }
        public bool IsTransmittingSession { get; set; }
        public IReadOnlyDictionary<string, IParticipant> Participants { get { return participants; } }

        public string GetConnectToken(string tokenSigningKey, TimeSpan tokenExpirationDuration) { return LoginSession.Token(Key.Name, tokenExpirationDuration); }

        /// <summary>
        /// The audio and text flags and the access token are ignored, and the join always succeeds.
        /// Only the transmit policy is kept.
        /// </summary>
        public IAsyncResult BeginConnect(bool connectAudio, bool connectText, TransmitPolicy transmitPolicy, string accessToken, AsyncCallback callback)
        {
            var result = new AsyncResult<bool>(callback);
            IsTransmittingSession = transmitPolicy == TransmitPolicy.Yes;
            AudioState = ConnectionState.Connecting;
            Changed(nameof(AudioState));
            Client.Post(() =>
            {
                AudioState = ConnectionState.Connected;
                Changed(nameof(AudioState));
                participants.Add(new Participant(login.Account, this));
                result.SetComplete(true);
            });
            return result;
        }

        public void EndConnect(IAsyncResult result) { _ = ((AsyncResult<bool>)result).Result; }

        public void Set3DPosition(Vector3 speakerPos, Vector3 listenerPos, Vector3 listenerAtOrient, Vector3 listenerUpOrient) { }
    }

    internal class Participant : IParticipant
    {
        public Participant(AccountId account, IChannelSession channel) { Account = account; ParentChannelSession = channel; }
        public AccountId Account { get; }
        public IChannelSession ParentChannelSession { get; }
        /// <summary>
        /// Every participant reports itself as the local user. This holds here only because the
        /// single participant ever added is the logged-in account, whereas Vivox also lists other
        /// users, for whom this is false.
        /// </summary>
        public bool IsSelf { get { return true; } }
        public bool LocalMute { get; set; }
    }

    internal class Participants : IReadOnlyDictionary<string, IParticipant>
    {
        private readonly Dictionary<string, IParticipant> items = new Dictionary<string, IParticipant>();

        public IParticipant this[string key] { get { return items[key]; } }
        public event EventHandler<KeyEventArg<string>> AfterKeyAdded;
        public event EventHandler<KeyEventArg<string>> BeforeKeyRemoved;
        public event EventHandler<ValueEventArg<string, IParticipant>> AfterValueUpdated;

        internal void Add(IParticipant participant)
        {
            items[participant.Account.Name] = participant;
            AfterKeyAdded?.Invoke(this, new KeyEventArg<string>(participant.Account.Name));
        }

        public IEnumerator<IParticipant> GetEnumerator() { return items.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
