/*
 * PersonalInfoData holds the signed-in user's profile behind properties, and setting its
 * expiration time also updates Player's VIP flag. The remaining classes mirror server JSON replies
 * for JsonUtility: an envelope of action, msg, e_msg, status and result. Its result is user login
 * data, a page of 2D templates, or a plain string. Field names must match the JSON keys, since
 * JsonUtility fills fields by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetworkData
{
    public class PersonalInfoData
    {
        private string userName;
        private string userRole;
        private string userDescript;
        private string userPhone;
        private string userServerIcon;
        private string userLocalIcon;
        private string token;
        private int userId;
        private bool loginSuccessful;

        private int howManyTimes;
        private string expirationTime;

        public int HowManyTimes
        {
            set { howManyTimes = value; }
            get { return howManyTimes; }
        }
        /// <summary>
        /// The raw string is stored before parsing, so the getter returns it even if parsing
        /// throws. A time strictly later than the local clock sets vip and posts "VIPFresh". An
        /// equal or earlier time clears vip with no notification, so yesterday's date turns VIP off
        /// quietly.
        /// </summary>
        public string ExpirationTime
        {
            set
            {
                expirationTime = value;
                System.Console.WriteLine(expirationTime);
                var time = Player.Instance.GetDateTime(expirationTime);
                if (System.DateTime.Compare(time, System.DateTime.Now) > 0)
                {
                    Player.Instance.vip = true;
                    ObserverNotificationCenter.Instance.PostNotify("VIPFresh");
                }
                else
                {
                    Player.Instance.vip = false;
                }
            }
            get { return expirationTime; }
        }

        public string UserName
        {
            set { userName = value; }
            get { return userName; }
        }
        public string UserDescription
        {
            set { userDescript = value; }
            get { return userDescript; }
        }
        public string UserRole
        {
            set { userRole = value; }
            get { return userRole; }
        }
        public string UserPhone
        {
            set { userPhone = value; }
            get { return userPhone; }
        }
        public int UserId
        {
            set { userId = value; }
            get { return userId; }
        }
        public string Token
        {
            set { token = value; }
            get { return token; }
        }
        public bool LoginSuccessful
        {
            set { loginSuccessful = value; }
            get { return loginSuccessful; }
        }
        public string UserServerIcon
        {
            set { userServerIcon = value; }
            get { return userServerIcon; }
        }
        /// <summary>
        /// Read-only and always "iconImage"; BackendServerHelper uses it as the file name for the
        /// downloaded icon.
        /// </summary>
        public string UserLocalIcon
        {
            get
            {
                userLocalIcon = "iconImage";
                return userLocalIcon;
            }
        }

    }

    /// <summary>
    /// Status 0 marks success in the replies BackendServerHelper checks, and msg is what gets
    /// logged on failure.
    /// </summary>
    [System.Serializable]
    public class ServerLoginData
    {
        public string action;
        public string e_msg;
        public string msg;
        public ServerResultData result;
        public int status;
    }

    [System.Serializable]
    public class Template2DData
    {
        public string action;
        public string e_msg;
        public string msg;
        public Template2DPageList result;
        public int status;
    }

    [System.Serializable]
    public class Template2DPageList
    {
        public List<Template2DList> list;
        public bool hasPreviousPage;
        public bool hasNextPage;
        public int pages;
        public int pageNum;
    }

    [System.Serializable]
    public class Template2DList
    {
        public string backgroudImage;
        public string clotheImage;
        public string clotheThumbnail;
        public int width;
        public int height;
        public string createTime;
        public int genrel1;
        public int genrel2;
        public int id;
        public int newId;
        public int status;
        public string templateName;
        public string thumbnail;
        public int userType;
        public bool have;
        public double price;
    }

    [System.Serializable]
    public class ServerResultData
    {
        public ServerUserData user;
        public string token;
    }

    /// <summary>
    /// Reply whose result is a bare string; for the file upload it is the stored file's reference,
    /// used as picUrl or headPhoto.
    /// </summary>
    [System.Serializable]
    public class ServerUniqueData
    {
        public string action;
        public string e_msg;
        public string msg;
        public string result;
        public int status;
    }

    /// <summary>
    /// User record nested in a login reply's result alongside the token.
    /// </summary>
    [System.Serializable]
    public class ServerUserData
    {
        public int companyId;
        public string companyName;
        public int createTime;
        public string defaultShippingAddressId;
        public string downloadTheChannels;
        public string email;
        public string expirationTime;
        public string headPhoto;
        public int howManyTimes;
        public int id;
        public string identity;
        public string ip;
        public string loginName;
        public string nickname;
        public float pay;
        public string phone;
        public string sex;
        public int status;
        public int subordinateExpirationTime;
        public int subordinatePay;
    }

}
