public enum BattleResult
{
    None = 0,
	Win = 1,
	Lose = 2,
}

/// <summary>
/// Values are implicit: Field is 0, so a default CameraMode is Field.
/// </summary>
public enum CameraMode
{
	Field,
	Battle,
}

public enum CameraZoom
{
	None = 0,
	In = 1,
	Out = 2,
	Origin = 3,
}

public enum EffectState
{
	None = 0,
	ApplyEffect = 1,
	StartEffect = 2,
	EndEffect = 3,
	Failed = 4, // Non-existent effect key
}

/// <summary>
/// Shares member names with ClsType but not values, e.g. Attack is 0 here and 2 there.
/// </summary>
public enum FormationType
{
	Attack = 0,
	Balance = 1,
	Normal = 2,
	Defence = 3,
	None = 4,
}

public enum ClsType
{
	Defence = 0,
	Balance = 1,
	Attack = 2,
	Magic = 3,
	None = 4,
}

public enum CnChannelType // 중국 채널
{
	Channel_Internal = 0, // 내부배포용
	Channel_RenRen = 1, // 런런 왕
	Channel_UC = 2, // UC 위티엔
	Channel_360 = 3, // 360 어플스토어
	Channel_BAIDU = 4, // 바이두
	Channel_TGBUS = 5, // TGBUS 통궁왕
	Channel_MZW = 6, // MZW 멍쿤왕
	Channel_NSTORE = 7, // NSTORE 다운웨이안자후
	Channel_ZQ = 8, // 쯔치 뎬뎬우어스 정품인증
}

public enum DecorationSlot
{
	None = 0,
	Costume = 1,
	Head = 2,
	Wing = 3,
	Tail = 4,
	Pet = 5
}

public enum EquipSlot
{
	None = 0,
	Armor = 1,
	Weapon = 2,
	Earring = 3,
	Necklace = 4,
	Bracelet = 5,
	Ring = 6
}
