/*
 * Serializable classes that nest a product name and version under platformInterface and
 * initializeOptions, so settings can be stored in that shape.
 */
using System;
using UnityEngine;

[Serializable]
public class EpicGamesStoreSettings {
    public PlatformInterfaceSettings  platformInterface;
}

[Serializable]
public class PlatformInterfaceSettings {
    public InitializeOptionsSettings   initializeOptions;
}

[Serializable]
public class InitializeOptionsSettings {
    public string   productName;
    public string   productVersion;
}
