/*
 * Receives each available photo, or word that no photos exist.
 */
using DALTETEC.Photobomb.Model;

namespace DALTETEC.Photobomb.Controller
{
    public interface IPhotoAvailabilityDelegate
    {
        void OnPhotoAvailable(Photo photo);
        void OnNoPhotosFound();
    }
}
