/*
 * Holds character status, currently only trust defaulting to 50, and prints it as one text line.
 */
using System.Text;

/**
 * キャラクターステータスをまとめるクラス
 */
public class UserData {
    // 信用度
    public int trust = 50;

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine($"trust : {trust}");

        return sb.ToString();
    }
}
