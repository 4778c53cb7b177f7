using UnityEngine;

public class GameConst
{	
	public const float VERY_SMALL_VALUE = 0.1f;
	public const float GLOBAL_SOUND_COOLDOWN = 0.05f;
	
	public const int USED_BINDING_VERSION = 21;
	
	//How many seconds can a jump be input before the player lands on the ground?
	public const float LATE_JUMP_TOLERANCE = 0.15f;
	
	public const float LOADING_MUSIC_CROSSFADE_TIME = 1.2f;
	
    //Build Mode Consts
    public const float INSIDE_OFFSET = 1000;
    public const float INSIDE_OFFSET_CHECK = 800;
    public const float BUILD_MODE_RENDERING_OFFSET = 21500;

    

	//How high can a platform be while still being considered part of the ladder?
	public const float LADDER_REQUIRED_OFFSET = 1;
	
	public const float LADDER_MERGE_OFFSET = 0.4f;
	
	//How much extra width does a platform have for good jumping experience?
	public const float PLATFORM_WIDTH_OFFSET = 0.75f;
	
	public const float PLATFORM_NAV_OFFSET = 0.3f;

	public const float ANIMATION_SNAP_SPEED = 50;

	public const float TIME_BETWEEN_UI_INPUTS = 0.17f;

	public const bool USE_OBJECT_CULLING = true;

	/// <summary>
	/// Read from the balance data on every access rather than cached, so edits to that data apply
	/// on the next read. The key string must match the entry name there exactly. As a property, it
	/// cannot be used where a compile-time constant is required.
	/// </summary>
	public static float WORLD_GRAVITY { get{ return GameUtil.globalBalanceData.GetValue("WorldGravity"); }}

	public const RigidbodyInterpolation2D DEFAULT_RB_INTERPOLATION_MODE = RigidbodyInterpolation2D.Interpolate;

	public const int MAX_NUMBER_AUTOSAVE = 250;
	
	/// <summary>
	/// Paired with SELL_TO_BUY_RATIO as reciprocals. An item bought for 100 sells for 50, and 50
	/// times 2 gives back 100. Change both together so the round trip still holds.
	/// </summary>
	public const float BUY_TO_SELL_RATIO = 0.5f;

	public const float SELL_TO_BUY_RATIO = 2;
	
	#region vibrations

	public const float MAX_VIBRATION_VALUE = 2;

	#endregion vibrations
	#region Conversation
	/// <summary>
	/// Like WORLD_GRAVITY, each conversation speed is looked up by key on every read.
	/// </summary>
	public static float CONVERSATION_SPEED
	{
		get { return GameUtil.globalBalanceData.GetValue("ConversationSpeed"); }
	}	
	public static float FAST_CONVERSATION_SPEED
	{
		get { return GameUtil.globalBalanceData.GetValue("FastConversationSpeed"); }
	}
	public static float INDEPENDENT_CONVERSATION_SPEED
	{
		get { return GameUtil.globalBalanceData.GetValue("IndependentConversationSpeed"); }
	}
	public static float INTRO_CONVERSATION_SPEED
	{
		get { return GameUtil.globalBalanceData.GetValue("IntroConversationSpeed"); }
	}
	#endregion
	#region Plants

	/// <summary>
	/// Plant values are also fetched from balance data per read, so callers in tight loops repeat
	/// the lookup each time.
	/// </summary>
	public static float PLANT_DRY_TIME
	{
		get { return GameUtil.globalBalanceData.GetValue("PlantDryTime"); }
	}
	public static float PLANT_DRY_GROWTH_MULTIPLIER
	{
		get { return GameUtil.globalBalanceData.GetValue("PlantDryGrowthMultiplier"); }
	}
	public static float PLANT_RAIN_MAX_DRYNESS
	{
		get { return GameUtil.globalBalanceData.GetValue("PlantRainMaxDryness"); }
	}

	#endregion

	#region bubbles

	/// <summary>
	/// Bubble scale ranges from 0.9 to 1.4. Keep the minimum at or below the maximum.
	/// </summary>
	public const float MIN_BUBBLE_SCALE = 0.9f;
	public const float MAX_BUBBLE_SCALE = 1.4f;

	#endregion bubbles

	#region ConversationSoundEffect
	public static float CONVERSATION_SOUND_TIME_COOLDOWN
	{
		get { return GameUtil.globalBalanceData.GetValue("ConversationSoundTimeCooldown"); }
	}
	public static float CONVERSATION_SOUND_LINE_COOLDOWN
	{
		get { return GameUtil.globalBalanceData.GetValue("ConversationSoundLineCooldown"); }
	}
	#endregion
	#region Conversation Shake
	/// <summary>
	/// How much the screen shakes in the x axis when the conversation is ongoing
	/// </summary>
	public static float CONVERSATION_SHAKE_AMPLITUDE_X
	{
		get { return GameUtil.globalBalanceData.GetValue("ConversationShakeAmplitudeX"); }
	}
	/// <summary>
	/// How much the screen shakes in the y axis when the conversation is ongoing
	/// </summary>
	public static float CONVERSATION_SHAKE_AMPLITUDE_Y
	{
		get { return GameUtil.globalBalanceData.GetValue("ConversationShakeAmplitudeY"); }
	}
	/// <summary>
	/// The minimum speed of a camera shake when the screen shakes
	/// </summary>
	public static float CONVERSATION_SHAKE_SPEED_MIN
	{
		get { return GameUtil.globalBalanceData.GetValue("ConversationShakeSpeedMin"); }
	}
	/// <summary>
	/// The maximum speed of a camera shake when the screen shakes
	/// </summary>
	public static float CONVERSATION_SHAKE_SPEED_MAX
	{
		get { return GameUtil.globalBalanceData.GetValue("ConversationShakeSpeedMax"); }
	}
	/// <summary>
	/// The minimum angle at which a camera shake happens during a shake
	/// </summary>
	public static float CONVERSATION_SHAKE_ANGLE_MIN
	{
		get { return GameUtil.globalBalanceData.GetValue("ConversationShakeAngleMin"); }
	}
	/// <summary>
	/// The maximum angle at which a camera shake happens during a shake
	/// </summary>
	public static float CONVERSATION_SHAKE_ANGLE_MAX
	{
		get { return GameUtil.globalBalanceData.GetValue("ConversationShakeAngleMax"); }
	}
	#endregion
}
