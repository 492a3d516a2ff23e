namespace BrisaTec.Util
{
    /// <summary>An object that the game's JSON tells before it writes it and after it has read it.</summary>
    public interface IJsonSerializeReceiver
    {
        void OnBeforeJsonSerialize(Json.OptionFlags flags);
        void OnAfterJsonDeserialize(Json.OptionFlags flags);
    }
}
