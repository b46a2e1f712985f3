namespace SerialDevMan
{
  /// <summary>
  /// ASCII control codes of the PIN PAD protocol
  /// </summary>
  public static class Misc
  {
    /// <summary>
    /// Start of text
    /// </summary>
    public const byte STX = 0x02;

    /// <summary>
    /// Acknowledge
    /// </summary>
    public const byte ACK = 0x06;

    /// <summary>
    /// Negative acknowledge
    /// </summary>
    public const byte NAK = 0x15;
  }
}
