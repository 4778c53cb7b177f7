/*
 * Unity component on PlatformManager holding the Epic product, deployment and client values and
 * the rich presence database that EpicPlatformSpecifics reads.
 */
using UnityEngine;

public class EpicGamesStoreComponent : MonoBehaviour {
    public string ProductName;
    public string ProductVersion;

    public string ProductId;
    public string SandboxId;
    public string DeploymentId;

    public string   ClientId;
    public string   ClientSecret;

    public RichPresenceInfoDatabase     RichPresenceDB;
}
