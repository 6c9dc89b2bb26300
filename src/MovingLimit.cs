/// 플레이어 이동 범위 (슬롯 영역의 좌우상하 경계)
[System.Serializable]
public struct MovingLimit
{
    public float left;
    public float right;
    public float top;
    public float bottom;

    public MovingLimit(float left, float right, float top, float bottom)
    {
        this.left = left;
        this.right = right;
        this.top = top;
        this.bottom = bottom;
    }
}
