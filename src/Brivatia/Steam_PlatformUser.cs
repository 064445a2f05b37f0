using UnityEngine;

#if USE_STEAM
using Steamworks;
#endif
namespace brivatia
{
    public class Steam_PlatformUser : PlatformUser
    {
        protected override void SetUpUsername()
        {
#if USE_STEAM
            _username = SteamFriends.GetPersonaName();
#endif
        }
        protected override void SetUpProfileImage()
        {
#if USE_STEAM
            _profileImage = GetSteamImageAsTexture2D(SteamFriends.GetMediumFriendAvatar(SteamUser.GetSteamID()));
#endif
        }
#if USE_STEAM
        // Creates a texture2d from Steam Image index per https://wiki.facepunch.com/steamworks/SteamFriends::GetSteamID .. Because the steam integration provided by Steamworks.net is 'wonky'.
        private Texture2D GetSteamImageAsTexture2D(int iImage)
        {
            Texture2D ret = null;
            Texture2D reOriented = null;
            uint ImageWidth;
            uint ImageHeight;
            bool bIsValid = SteamUtils.GetImageSize(iImage, out ImageWidth, out ImageHeight);

            if (bIsValid)
            {
                byte[] Image = new byte[ImageWidth * ImageHeight * 4];

                bIsValid = SteamUtils.GetImageRGBA(iImage, Image, (int)(ImageWidth * ImageHeight * 4));

                if (bIsValid)
                {
                    ret = new Texture2D((int)ImageWidth, (int)ImageHeight, TextureFormat.RGBA32, false, true);
                    ret.LoadRawTextureData(Image);
                    ret.Apply();
                    reOriented = new Texture2D(ret.width, ret.height);
                    int xMax = ret.width;
                    int yMax = ret.height;

                    for (int x = 0; x < xMax; ++x)
                    {
                        for (int y = 0; y < yMax; ++y)
                        {
                            reOriented.SetPixel(x, yMax - y - 1, ret.GetPixel(x, y));
                        }
                    }
                    reOriented.Apply();
                }
            }

            return reOriented;
        }
#endif
    }
}
