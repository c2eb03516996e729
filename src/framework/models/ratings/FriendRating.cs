/*
 * An immutable rating entry for one user id, with a character flag that defaults to false.
 */
namespace Assets.framework.models.ratings
{
    public class FriendRating
    {
        public FriendRating(string userId, int rating, bool isCharacter = false)
        {
            UserId = userId;
            Rating = rating;
            IsCharacter = isCharacter;
        }

        public string UserId { get; private set; }
        public int Rating { get; private set; }
        public bool IsCharacter { get; private set; }
    }
}
