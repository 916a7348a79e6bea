namespace IxteTra
{
    // 动作通道号：0 留给 ActionPlayerX52Role 的根骨骼位移
    public enum ActionChannels
    {
        Body = 1,
    }
}
