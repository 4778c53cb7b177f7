/*
 * Connects the game to Epic Online Services. Initialize reads configuration from the
 * EpicGamesStoreComponent on PlatformManager, creates the platform interface and registers three
 * status callbacks. Update must run every frame: it ticks the SDK, which delivers all async
 * callbacks, and advances two stages, an Auth login (persistent first, falling back to the account
 * portal) and then a Connect login that yields a ProductUserId. Once both stages succeed it
 * signals ReadyToProceed once, caches the player's achievements and creates a presence handle,
 * which achievement unlocks, stats and rich presence depend on. ShutDown removes the callbacks
 * and, outside the editor, releases the SDK.
 */
using System;
using System.Collections.Generic;
using Epic.OnlineServices;
using Epic.OnlineServices.Achievements;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.Platform;
using Epic.OnlineServices.Presence;
using Epic.OnlineServices.Stats;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class EpicPlatformSpecifics : IPlatformSpecifics {
    /// <summary>
    /// Auth (Epic account) login progress. Update and the login and logout callbacks move it
    /// between LoggedOut, LoggingIn and LoggedIn.
    /// </summary>
    public enum LoginState : int {
        LoggedOut = 0,
        LoggedIn,
        LoggingIn,
        LoggingOut
    }
    /// <summary>
    /// Connect (product user) progress, which only starts once LoginState is LoggedIn. The
    /// notification callbacks drop it back to NotConnected.
    /// </summary>
    public enum ConnectState : int {
        Connected = 0,
        NotConnected,
        Connecting
    }
    
    /// <summary>
    /// Ensures PlatformManager.ReadyToProceed is called only once, on the first frame both stages
    /// are complete.
    /// </summary>
    private bool                        _isReadyToProceed;
    private ConnectState                _connectState = ConnectState.NotConnected;
    private EpicGamesStoreComponent     _egsComponent;

    private PlatformInterface   _platformInterface;

    /// <summary>
    /// Set by the Auth login callback. It is used to copy the auth token, to create and set
    /// presence, and to log out.
    /// </summary>
    private EpicAccountId       _epicAccountId;
    /// <summary>
    /// Set by Connect login or CreateUser. Achievement and stat calls need it.
    /// </summary>
    private ProductUserId       _productUserId;

    /// <summary>
    /// The token is held only briefly. Login clears it at the end of its callback, and Connect
    /// copies a fresh one before use.
    /// </summary>
    private Token               _authToken;
    
    /// <summary>
    /// Remembers whether the current login came from persistent auth, so a later sign-out also
    /// deletes the stored persistent credentials.
    /// </summary>
    private bool                _isPersistentAuth;

    /// <summary>
    /// Created lazily in Update once both stages succeed. Every UpdateRichPresence call reuses it,
    /// and ShutDown releases it.
    /// </summary>
    private PresenceModification
                                _presenceHandle;
    /// <summary>
    /// Holds two records: index 0 is the game name, and index 1 is the boat type that
    /// UpdateRichPresence overwrites.
    /// </summary>
    private DataRecord[]        _currentPresence;

    private LoginState          _loginState = LoginState.LoggedOut;

    /// <summary>
    /// These notification ids are kept so ShutDown can remove the same callbacks.
    /// </summary>
    private ulong               _authNotifyLoginStatusChangedId;
    private ulong               _connectNotifyLoginStatusChangedId;
    private ulong               _connectNotifyAuthExpirationId;
    
    /// <summary>
    /// Null until the first fully connected Update. It is then filled asynchronously by
    /// GetAllAchievements, keyed by achievement id.
    /// </summary>
    private Dictionary<string, PlayerAchievement>
                                _cachedAchievements;

    /// <summary>
    /// Unlock requests arriving before the query result has filled the cache are dropped, because
    /// the lookup fails.
    /// </summary>
    public void AddAchievement( string achievementName ) {
        if ( _platformInterface == null || _cachedAchievements == null ) return;

        if ( _cachedAchievements.TryGetValue( achievementName, out PlayerAchievement achievement ) ) {
            // Skips achievements that already have full progress or an unlock time.
            if ( achievement.Progress < 100 && achievement.UnlockTime == null ) {
                var options = new UnlockAchievementsOptions() {
                    AchievementIds = new [] { achievement.AchievementId },
                    UserId = _productUserId
                };
                // The achievement id travels as client data, so the callback can find the cached
                // entry and mark its Progress as 100 on success.
                _platformInterface.GetAchievementsInterface()
                    .UnlockAchievements(options, achievement.AchievementId, info => {
                    if ( info.ResultCode == Result.Success && _cachedAchievements.TryGetValue(info.ClientData.ToString(), out PlayerAchievement a) ) {
                        a.Progress = 100;
                    }

                    Debug.Log( $"Unlocking achievement {info.ClientData.ToString()} completed with code: {info.ResultCode}" );
                });
                
            }
        }
    }
    
    public void ClearAchievement( string achievementName ) { }
    
    public void ClearAllAchievements() { }

    /// <summary>
    /// Queries the player's achievements, then copies each one by index into the cache. The cache
    /// must already exist; Update creates it just before calling this.
    /// </summary>
    void GetAllAchievements() {
        if ( _platformInterface == null ) return;

        QueryPlayerAchievementsOptions options = new QueryPlayerAchievementsOptions() {
            UserId = _productUserId
        };
        _platformInterface.GetAchievementsInterface().QueryPlayerAchievements( options, null, info => {
            if ( info.ResultCode == Result.Success ) {
                uint count = _platformInterface.GetAchievementsInterface().GetPlayerAchievementCount( new GetPlayerAchievementCountOptions() {
                    UserId = _productUserId
                });

                for ( uint i = 0; i < count; ++i ) {
                    CopyPlayerAchievementByIndexOptions copyOptions = new CopyPlayerAchievementByIndexOptions() {
                        AchievementIndex = i,
                        UserId = _productUserId
                    };
                    if ( _platformInterface.GetAchievementsInterface().CopyPlayerAchievementByIndex( copyOptions, out PlayerAchievement achievement ) == Result.Success ) {
                        // Dictionary.Add throws on a duplicate key. Update calls this only at the
                        // moment it creates the cache.
                        _cachedAchievements.Add( achievement.AchievementId, achievement );
                    }
                }
            }
            else {
                Debug.LogError( $"Failed to query achievements with code: {info.ResultCode}" );
            }
        });
    }

    public SaveSystem<T> CreateSaveSystem<T>(string path, string backupPath) where T : new() {
        return new SteamSaveSystem<T>(path, backupPath);
    }

    public void Enable() { }

    public void ForceSignOutUser() { }

    /// <summary>
    /// Returns the product version configured on the component, or an empty string if Initialize
    /// has not found the component.
    /// </summary>
    public string GetBuildId() {
        if ( _egsComponent != null ) {
            return _egsComponent.ProductVersion;
        }
        return "";
    }

    public int GetCurrentUserId() {
        return 0;
    }

    public void GetGamerPicture( Image image ) { }

    public string GetGamerTag() {
        return "";
    }

    /// <summary>
    /// True once the Auth stage is finished, even if the Connect stage is still pending.
    /// </summary>
    public bool HasActiveUser() {
        return _loginState == LoginState.LoggedIn;
    }

    public void InitController( Player player ) { }

    /// <summary>
    /// Most members, including Update, return early while _platformInterface is null, so nothing
    /// happens until this succeeds.
    /// </summary>
    public bool Initialize() {
        _egsComponent = PlatformManager.Instance.GetComponent<EpicGamesStoreComponent>();
        if ( _egsComponent == null ) {
            Debug.LogError( "Missing component on PlatformManager.\nPlease add the EpicGamesStoreComponent component." );
            return false;
        }

        // Presence starts with the product name and an empty boat type.
        _currentPresence = new [] {
            new DataRecord() {
                Key = "GameName",
                Value = _egsComponent.ProductName
            },
            new DataRecord() {
                Key = "BoatType",
                Value = ""
            }
        };

        var initializeOptions = new InitializeOptions() {
            ProductName = _egsComponent.ProductName,
            ProductVersion = _egsComponent.ProductVersion
        };
        var initializeResult = PlatformInterface.Initialize( initializeOptions );
        // ShutDown never calls PlatformInterface.Shutdown in the editor, so a later play session
        // sees AlreadyConfigured. Only that case is accepted; any other non-success result aborts.
        bool allowFailureResults = Application.isEditor && initializeResult == Result.AlreadyConfigured;
        if ( initializeResult != Result.Success && !allowFailureResults ) {
            Debug.LogError( $"Failed to initialize EGS platform interface with result: {initializeResult}" );
            return false;
        }
        
        var options = new Epic.OnlineServices.Platform.Options() {
            ClientCredentials = new ClientCredentials() {
                ClientId = _egsComponent.ClientId,
                ClientSecret = _egsComponent.ClientSecret
            },
            DeploymentId = _egsComponent.DeploymentId,
            Flags = 0,
            IsServer = false,
            ProductId = _egsComponent.ProductId,
            SandboxId = _egsComponent.SandboxId,
            TickBudgetInMilliseconds = 0
        };

        // A null result means creation failed, and Initialize reports false.
        _platformInterface = PlatformInterface.Create( options );
        if ( _platformInterface == null ) {
            Debug.LogError( "Failed to create EGS platform interface" );
            return false;
        }

        // Outside the editor, the SDK checks whether the game was started through the launcher and
        // restarts through it if not.
        if ( !Application.isEditor ) {
            _platformInterface.CheckForLauncherAndRestart();
        }

        // These callbacks only reset state. Update starts the next login or connect on a later
        // frame.
        _authNotifyLoginStatusChangedId = _platformInterface.GetAuthInterface().AddNotifyLoginStatusChanged(
            new Epic.OnlineServices.Auth.AddNotifyLoginStatusChangedOptions(),
            null,
            OnAuthNotifyLoginStatusChanged );
        
        _connectNotifyLoginStatusChangedId = _platformInterface.GetConnectInterface().AddNotifyLoginStatusChanged(
            new Epic.OnlineServices.Connect.AddNotifyLoginStatusChangedOptions(),
            null,
            OnConnectNotifyLoginStatusChanged );
        
        _connectNotifyAuthExpirationId = _platformInterface.GetConnectInterface().AddNotifyAuthExpiration(
            new AddNotifyAuthExpirationOptions(),
            null,
            OnConnectNotifyAuthExpiration );

        return true;
    }

    /// <summary>
    /// Starts an asynchronous Auth login, and only from LoggedOut. Persistent mode uses stored
    /// credentials; otherwise the account portal is used. The state is set to LoggingIn first, so
    /// Update, which calls this every frame while logged out, does not start a second login.
    /// </summary>
    private void Login(bool isPersistent, string token = null) {
        if ( _loginState != LoginState.LoggedOut ) return;
        if (  _platformInterface == null ) return;

        _loginState = LoginState.LoggingIn;

        Epic.OnlineServices.Auth.Credentials credentials = new Epic.OnlineServices.Auth.Credentials() {
            Type = isPersistent ? LoginCredentialType.PersistentAuth : LoginCredentialType.AccountPortal,
            Id = null,
            Token = token
        };

        Epic.OnlineServices.Auth.LoginOptions options = new Epic.OnlineServices.Auth.LoginOptions() {
            Credentials = credentials,
            ScopeFlags = AuthScopeFlags.BasicProfile | AuthScopeFlags.Presence
        };
        // The callback runs during a later Tick. With no local user id the login result code
        // decides the outcome; otherwise success depends on whether the auth token can be copied.
        _platformInterface.GetAuthInterface().Login( options, null, ( Epic.OnlineServices.Auth.LoginCallbackInfo callbackInfo) => {
            _epicAccountId = callbackInfo.LocalUserId;

            Result result;
            if ( _epicAccountId == null ) {
                result = callbackInfo.ResultCode;
            }
            else {
                result = _platformInterface.GetAuthInterface().CopyUserAuthToken(
                    new CopyUserAuthTokenOptions(),
                    _epicAccountId,
                    out _authToken
                );
            }

            if ( result == Result.Success ) {
                _loginState = LoginState.LoggedIn;
                _isPersistentAuth = isPersistent; 
            }
            else {
                _loginState = LoginState.LoggedOut;

                // A failed persistent login deletes any stored refresh token and retries at once
                // through the account portal. The state is already LoggedOut, so the nested Login
                // call proceeds.
                if ( isPersistent ) {
                    Debug.LogError( $"Failed to obtain persistent auth with code: {callbackInfo.ResultCode}" );
                    if ( _authToken != null ) {
                        _platformInterface.GetAuthInterface().DeletePersistentAuth( new DeletePersistentAuthOptions() {
                            RefreshToken = _authToken.RefreshToken
                        }, null, null );
                    }

                    this.Login(false);
                }
                else {
                    Debug.LogError( $"Fail to retrieve auth token with code: {result}" );
                }
            }

            // The token is cleared in every outcome.
            _authToken = null;
        });  
    }

    /// <summary>
    /// Second stage: exchanges the Epic access token for a product user id through the Connect
    /// interface. It runs only when logged in, not connected and with an SDK instance. Setting
    /// Connecting blocks repeat calls from Update.
    /// </summary>
    private void Connect() {
        if ( _loginState != LoginState.LoggedIn ) return;
        if ( _connectState != ConnectState.NotConnected ) return;
        if ( _platformInterface == null ) return;

        _connectState = ConnectState.Connecting;
        
        Result tokenResult = _platformInterface.GetAuthInterface().CopyUserAuthToken( 
            new CopyUserAuthTokenOptions(), 
            _epicAccountId, 
            out _authToken );
        // Returning to NotConnected lets Update retry on the next frame.
        if ( tokenResult != Result.Success ) {
            Debug.LogError( $"Fail to fetch/refresh auth token with code: {tokenResult}" );
            _connectState = ConnectState.NotConnected;
            return;
        }

        Epic.OnlineServices.Connect.LoginOptions loginOptions = new Epic.OnlineServices.Connect.LoginOptions() {
            Credentials = new Epic.OnlineServices.Connect.Credentials() {
                Token = _authToken.AccessToken,
                Type = ExternalCredentialType.Epic
            },
            UserLoginInfo = null
        };
        _platformInterface.GetConnectInterface().Login( loginOptions, null, info => {
            if ( info.ResultCode == Result.Success ) {
                _productUserId = info.LocalUserId;
                _connectState = ConnectState.Connected;
            }
            else if ( info.ResultCode == Result.InvalidUser ) {
                //"Temporarily" store this user in case the player creates an account
                var createUserOptions = new CreateUserOptions() {
                    ContinuanceToken = info.ContinuanceToken
                };
                _platformInterface.GetConnectInterface().CreateUser( createUserOptions, null, createUserInfo => {
                    if ( createUserInfo.ResultCode == Result.Success ) {
                        _productUserId = createUserInfo.LocalUserId;
                        _connectState = ConnectState.Connected;
                    }
                    else {
                        Debug.LogError( $"Failed to connect after invalid user with code: {createUserInfo.ResultCode}" );
                        _connectState = ConnectState.NotConnected; 
                    }
                });
            }
            else {
                // Other failures also return to NotConnected, so Update keeps retrying each frame.
                Debug.LogError( $"Failed to connect with code: {info.ResultCode}" );
                _connectState = ConnectState.NotConnected; 
            }
        });
    }

    /// <summary>
    /// Acts when the SDK reports the Epic account as signed out or local-only while this class
    /// still holds LoggedIn. It logs out and, for a persistent login, deletes the stored
    /// credentials. LoggedOut is set only in the logout callback, after which Update tries a
    /// persistent login again.
    /// </summary>
    void OnAuthNotifyLoginStatusChanged(Epic.OnlineServices.Auth.LoginStatusChangedCallbackInfo info) {
        if ( info.CurrentStatus == LoginStatus.NotLoggedIn || info.CurrentStatus == LoginStatus.UsingLocalProfile ) {
            if ( _loginState == LoginState.LoggedIn ) {
                _platformInterface.GetAuthInterface().Logout(new LogoutOptions() {
                    LocalUserId = _epicAccountId
                }, null, logoutInfo => {
                    if ( _isPersistentAuth ) {
                        _platformInterface.GetAuthInterface().DeletePersistentAuth(
                            new DeletePersistentAuthOptions(),
                            null,
                            data => { } );
                    }

                    _loginState = LoginState.LoggedOut;
                });
            }
        }
    }

    /// <summary>
    /// A Connect status of not logged in or local-only resets the connect state, so Update
    /// reconnects on a later frame.
    /// </summary>
    void OnConnectNotifyLoginStatusChanged(Epic.OnlineServices.Connect.LoginStatusChangedCallbackInfo data) {
        if ( data.CurrentStatus == LoginStatus.NotLoggedIn || data.CurrentStatus == LoginStatus.UsingLocalProfile ) {
            _connectState = ConnectState.NotConnected;
        }
    }
       
    /// <summary>
    /// On the Connect auth-expiration notice, marking NotConnected makes Update run Connect again
    /// with a freshly copied Epic token.
    /// </summary>
    void OnConnectNotifyAuthExpiration(AuthExpirationCallbackInfo info) {
        _connectState = ConnectState.NotConnected;
    }

    public void InitializeSaveSystem<T>(SaveSystem<T> fileSystem) where T : new() { }

    public bool IsInitializeAndReadyToUse<T>(SaveSystem<T> saveSystem) where T : new() {
        return true;
    }

    public void OnFrameLateInitialize() { }

    public void OpenHelp() { }

    public void ShowUserProfile() { }

    /// <summary>
    /// In the editor the SDK stays initialized after this, which is why Initialize tolerates
    /// AlreadyConfigured.
    /// </summary>
    public void ShutDown() {
        if ( _presenceHandle != null ) {
            _presenceHandle.Release();
        }
        
        if ( _platformInterface != null ) {
            _platformInterface.GetAuthInterface().RemoveNotifyLoginStatusChanged( _authNotifyLoginStatusChangedId );
            _platformInterface.GetConnectInterface().RemoveNotifyLoginStatusChanged( _connectNotifyLoginStatusChangedId );
            _platformInterface.GetConnectInterface().RemoveNotifyAuthExpiration( _connectNotifyAuthExpirationId );
            
            if ( !Application.isEditor ) {
                _platformInterface.Release();
                _platformInterface = null;

                PlatformInterface.Shutdown();
            }
        }
    }

    public void TryConnectUser() { }

    /// <summary>
    /// Tick delivers the SDK callbacks, so no login, query or presence result arrives unless this
    /// runs.
    /// </summary>
    public void Update() {
        if ( _platformInterface == null ) return;
        
        _platformInterface.Tick();
        // Only one stage starts per frame. LoggedOut starts a persistent login; LoggedIn while
        // NotConnected starts Connect.
        if ( _loginState == LoginState.LoggedOut ) {
            this.Login(true);
        }
        else if ( _loginState == LoginState.LoggedIn && _connectState == ConnectState.NotConnected) {
            this.Connect();
        }
        
        
        // Once both stages are done: notify PlatformManager once, start the single achievement
        // query, and create the presence handle.
        if ( _loginState == LoginState.LoggedIn && _connectState == ConnectState.Connected ) {
            if ( !_isReadyToProceed ) {
                _isReadyToProceed = true;
                PlatformManager.Instance.ReadyToProceed();
            }

            if ( _cachedAchievements == null ) {
                _cachedAchievements = new Dictionary<string, PlayerAchievement>();
                this.GetAllAchievements();
            }
            
            if ( _presenceHandle == null ) {
                CreatePresenceModificationOptions options = new CreatePresenceModificationOptions() {
                    LocalUserId = _epicAccountId
                };
                _platformInterface.GetPresenceInterface().CreatePresenceModification( options, out _presenceHandle );
            }
        }
    }

    /// <summary>
    /// Only stat types within the NUMBER_OF_CRABS to BECAME_SUPER_HUMAN enum range are sent, and
    /// only with a valid product user id. The enum name becomes the EOS stat name.
    /// </summary>
    public void UpdatePlatformStat( GameStatType stat, float optionalData ) {
        bool isDataValid = false;
        if ( stat >= GameStatType.NUMBER_OF_CRABS && stat <= GameStatType.BECAME_SUPER_HUMAN ) {
            isDataValid = true;
        }

        if ( !isDataValid || _platformInterface == null || _productUserId == null || !_productUserId.IsValid() ) {
            return;
        }
        
        //Note: E.G.S uses uint as value for stats ingestion, so convert it to int (round to the upper value)
        int value = Mathf.CeilToInt( optionalData * 100f );
        string statName = stat.ToString();
    
        var options = new IngestStatOptions() {
            Stats = new [] {
                new IngestData() {
                    IngestAmount = value,
                    StatName = stat.ToString()
                }
            },
            UserId = _productUserId
        };
        // The client data string carries the description that the callback logs.
        _platformInterface.GetStatsInterface().IngestStat( options, $"Update {statName} with value {value}", info => {
            Debug.Log( $"Ingest stat completed with code: {info.ResultCode} for query: {info.ClientData.ToString()}" );
        });
    }

    /// <summary>
    /// Finds the rich presence entry whose Id string equals stringID; an unknown id sends an empty
    /// boat type. Calls made before the presence handle exists, meaning before both stages finish,
    /// are ignored.
    /// </summary>
    public void UpdateRichPresence( string stringID ) {
        if ( _platformInterface == null || _presenceHandle == null ) return;
        
        var richPresence = _egsComponent.RichPresenceDB.RichPresences.Find( p => p.Id.ToString() == stringID );

        // Only record 1 changes; record 0 keeps the product name set in Initialize.
        _currentPresence[1] = new DataRecord() {
            Key = "BoatType",
            Value = richPresence == null ? "" : richPresence.Text.Value
        };
        
        var options = new PresenceModificationSetDataOptions() {
            Records = _currentPresence
        };
        // The records are written into the handle first, then SetPresence submits the handle for
        // the Epic account.
        _presenceHandle.SetData( options );
        
        var setOptions = new SetPresenceOptions() {
            LocalUserId = _epicAccountId,
            PresenceModificationHandle = _presenceHandle
        };
        _platformInterface.GetPresenceInterface().SetPresence( setOptions, null, ( SetPresenceCallbackInfo info ) => {
            Debug.Log( $"SetPresence completed with code: {info.ResultCode}" );
        });
    }
}
