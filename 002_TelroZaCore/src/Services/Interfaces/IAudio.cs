/*
 * Declares one operation for playing an audio file identified by its name.
 */
namespace TelroZa.Core.Services.Interfaces
{
    public interface IAudio
    {
        void PlayAudioFile(string fileName);
    }
}
