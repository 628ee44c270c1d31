/*
 * Names the three states an experience can report: loading, active and closing.
 */
namespace Dalrania.MediaCenter.UI
{
  public enum ExperienceState
  {
    Loading,
    Active,
    Closing
  }
}
