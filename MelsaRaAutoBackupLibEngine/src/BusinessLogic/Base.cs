/*
 * Gives derived types a fresh ID on construction, creation and modification times, a last-run
 * time, a cloning helper and a text-escaping helper.
 */
namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;
[Serializable]
public class Base<T> : ICloneable
{
  public Guid ID { get; set; } = Guid.NewGuid();

  DateTime _Date_Created { get; set; }

  public DateTime DateCreated
  {
    get => this._Date_Created;
    // The modification time is reset only when the creation time actually changes.
    set
    {
      if (!(value != this._Date_Created))
        return;
      this._Date_Created = value;
      this.DateLastModified = this._Date_Created;
    }
  }

  public DateTime DateLastModified { get; set; }

  public DateTime DateLastRun { get; set; }

  public Base()
  {
    this.DateLastRun = DateTime.MinValue;
    this.DateCreated = DateTime.Now;
  }

  /// <summary>
  /// Shallow copy; the cast throws unless `T` matches the runtime type or one of its bases.
  /// </summary>
  public object Clone() => (T) this.MemberwiseClone();

  /// <summary>
  /// Quotes text containing a space and appends ";" when a value follows, so "My Docs" with
  /// `valueWillFollow` true becomes "\"My Docs\";".
  /// </summary>
  protected static string EscapedString(object value, bool valueWillFollow)
  {
    if (value == null)
      throw new ArgumentNullException(nameof (value));
    string text = value.ToString() ?? "";
    if (text.IndexOf(' ') >= 0)
      text = "\"" + text + "\"";
    if (valueWillFollow)
      text += ";";
    return text;
  }
}
