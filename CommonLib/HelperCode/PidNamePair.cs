namespace CommonLib.HelperCode
{
  using System;
  using System.Windows;
  using System.Xml.Serialization;

  /// <summary>
  /// This class defines a name and unique identifier.
  /// </summary>
  [Serializable]
  public class PidNamePair
  {
      /// <summary>
      /// Id
      /// </summary>
      public int Pid;

      /// <summary>
      /// Field name
      /// </summary>
      public string Name;

      /// <summary>
      /// Initializes a new instance of the PidNamePair class.
      /// </summary>
      /// <param name="pid">id</param>
      /// <param name="name">field name</param>
      public PidNamePair(int pid, string name)
      {
          this.Pid = pid;
          this.Name = name;
      }

      /// <summary>
      /// Initializes a new instance of the PidNamePair class.
      /// </summary>
      /// <param name="pidCOMMAname">pid,name</param>
      public PidNamePair(string pidCOMMAname)
      {
          // Expects "pid,name". A missing comma throws IndexOutOfRangeException and a non-numeric
          // pid throws FormatException. Text after a second comma is dropped, so only names
          // without commas round-trip through ToString.
          string[] valArr = pidCOMMAname.Split(',');
          this.Pid = Convert.ToInt32(valArr[0]);
          this.Name = valArr[1];
      }

      /// <summary>
      /// Convert class object to a csv string.
      /// </summary>
      /// <returns>string as "Pid,Name"</returns>
      public override string ToString()
      {
          return string.Format("{0},{1}", Pid, Name);
      }

      /// <summary>
      /// Tests equality.
      /// </summary>
      /// <param name="obj">object to test against this object</param>
      /// <returns>equality</returns>
      public override bool Equals(object obj)
      {
          // Requires an exact type match, so an instance of a derived class never equals a
          // base-class instance.
          if (obj == null || this.GetType() != obj.GetType())
          {
              return false;
          }

          PidNamePair that = (PidNamePair)obj;
          // Names compare ordinally and case-sensitively, so "A" and "a" differ.
          return this.Pid == that.Pid && this.Name == that.Name;
      }

      /// <summary>
      /// Gets the hash code.
      /// </summary>
      /// <returns>the hash code</returns>
      public override int GetHashCode()
      {
          // Hashes the same two fields that Equals compares, so equal pairs give equal hash codes.
          return this.Pid.GetHashCode() ^ this.Name.GetHashCode();
      }
  }
}
