// Stand-in of the vendor framework's database value types (Telvovio.General): GString, GInt16 and
// GInt32 hold a value or Null, carry the procedure parameter name in SourceColumn and give their
// value to the database through DbValue.
using System;
using Telvovio.Support.Database;

namespace Telvovio.General
{
  /// <summary>Společný základ hodnotových typů: hodnota nebo Null, název parametru.</summary>
  public abstract class GDbValue : IGDbType, ICloneable
  {
    #region Fields
    protected object m_oValue;
    #endregion Fields
    //--------------------------------------------------------------------------------------
    #region Properties
    /// <summary>Název parametru procedury nebo sloupce.</summary>
    public string SourceColumn { get; set; }
    public bool IsNull => m_oValue == null;
    /// <summary>Hodnota pro databázi: <see cref="DBNull.Value"/> pro Null.</summary>
    public object DbValue
    {
      get { return m_oValue ?? DBNull.Value; }
      set { m_oValue = (value == null || value is DBNull) ? null : Convert(value); }
    }
    #endregion Properties
    //--------------------------------------------------------------------------------------
    #region Methods
    /// <summary>Převede hodnotu z databáze nebo od volajícího na vlastní typ.</summary>
    protected abstract object Convert(object value);
    public object Clone() => MemberwiseClone();
    public override string ToString() => m_oValue == null ? string.Empty : m_oValue.ToString();
    #endregion Methods
  }

  /// <summary>Řetězec s deklarovanou délkou; v JSON prostý řetězec.</summary>
  [Newtonsoft.Json.JsonConverter(typeof(Telvovio.Support.ExtData.GStringJsonConverter))]
  public class GString : GDbValue
  {
    private readonly int m_iLength;
    public GString() { }
    public GString(int length) { m_iLength = length; }
    public GString(string value) { m_oValue = value; }
    /// <summary>Nová hodnota Null (nikdy null reference).</summary>
    public static GString Null => new GString();
    public int Length => m_iLength;
    public string Value => (string)m_oValue;
    public string BaseValue => Value;
    public bool IsNullOrEmpty => string.IsNullOrEmpty(Value);
    public string BaseValueTrimmed => Value?.Trim();
    public GString Trimmed => IsNull ? Null : new GString(Value.Trim());
    protected override object Convert(object value) => value.ToString();
    public static implicit operator GString(string value) => value == null ? Null : new GString(value);
    public static GString operator +(GString left, GString right) => new GString(left.ToString() + right.ToString());
  }

  /// <summary>Celé číslo 16 bitů.</summary>
  public class GInt16 : GDbValue
  {
    public GInt16() { }
    public GInt16(short value) { m_oValue = value; }
    public static GInt16 Null => new GInt16();
    public short Value => (short)m_oValue;
    public short BaseValue => Value;
    protected override object Convert(object value) => System.Convert.ToInt16(value);
    public static implicit operator GInt16(short value) => new GInt16(value);
  }

  /// <summary>Celé číslo 32 bitů.</summary>
  public class GInt32 : GDbValue
  {
    public GInt32() { }
    public GInt32(int value) { m_oValue = value; }
    public static GInt32 Null => new GInt32();
    public int Value => (int)m_oValue;
    public int BaseValue => Value;
    protected override object Convert(object value) => System.Convert.ToInt32(value);
    public static implicit operator GInt32(int value) => new GInt32(value);
  }
}
