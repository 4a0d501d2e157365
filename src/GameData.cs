/// <summary>
/// 게임 데이터는 static 리스트와 리스트에서 ID로 접근이 가능한 Dictionary가 있다.
/// ID로 접근 하기 위해서는 Prepare가 필수로 실행 되어야함으로 앱 시작 후 서버에서 데이터 로드 후 실행하면 좋을 듯 하다~
/// </summary>
public class GameData
{
}
