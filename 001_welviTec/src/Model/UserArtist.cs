/*
 * An artist named by provider id and name, with an IsSelected flag that DeselectArtists resets.
 */
namespace welviTec.Model
{
    public class UserArtist : BaseModel
    {
        public string ProviderArtistId { get; set; }
        public string Name { get; set; }

        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }
    }
}
