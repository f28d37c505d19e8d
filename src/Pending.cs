using System;

unsafe partial class Module
{
    // [World]
    public static void UpdataBox(BBOX* box, D3DXVECTOR3 position) => throw new NotSupportedException("[World]");
    public static void ti(BBOX* box) => throw new NotSupportedException("[World]");
    public static void uj(CStage* stage) => throw new NotSupportedException("[World]");
    public static void ul(CStage* stage) => throw new NotSupportedException("[World]");
    public static void uf(ENEMY* enemy) => throw new NotSupportedException("[World]");
    public static void ua(CEnemy* enemy) => throw new NotSupportedException("[World]");
    public static void uq(CEfect* efect) => throw new NotSupportedException("[World]");
    // [Game]
    public static void SelectRender() => throw new NotSupportedException("[Game]");
    public static void SelectUpdata() => throw new NotSupportedException("[Game]");
    public static void GameRender() => throw new NotSupportedException("[Game]");
    public static void GameUpdata() => throw new NotSupportedException("[Game]");
    public static void LoadGame() { }
    // [Editor]
    public static void StageCreateRender() => throw new NotSupportedException("[Editor]");
    public static void StageCreateUpdata() => throw new NotSupportedException("[Editor]");
}
