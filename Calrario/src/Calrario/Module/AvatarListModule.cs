/*
 * Loads the avatar catalog into the list, keeps the selected avatar's chip, creation and level
 * bindings in step with the selection, and asks the game server to switch the player's avatar.
 * Init must build the list binding before FetchAvatars runs. The selection handler is attached
 * only once the catalog arrives, so both the selection details and ChangeAvatar's lookup rest on
 * _avatarList. When the ME binding changes, the player's fresh avatar, nick and money are copied
 * into the shown profile if it is their own.
 */
using Calrario.Model;
using Calrario.Net;
using Velleza;
using System;
using System.Collections.Generic;

namespace Calrario.Module
{
    public class AvatarListModule : ListModule
    {
        /// <summary>
        /// Both ids start from the player's current avatar; changing SelectedAvatarId updates the
        /// chip, created and level bindings only after a successful load.
        /// </summary>
        public Binding SelectedAvatarId = new Binding(GlobalModel.myAvatarId);
        public Binding MyAvatarId = new Binding(GlobalModel.myAvatarId);

        List<AvatarModel> _avatarList = new List<AvatarModel>();

        public Binding ProfileData = new Binding();
        public Binding SelectedAvatarChip = new Binding(0);
        public Binding SelectedAvatarCreated = new Binding(0);
        public Binding SelectedAvatarLevel = new Binding(0);
        public Binding Me = new Binding(GlobalModel.ME, "ME");

        public bool FreeAvatars { get; set; }

        public Action<Sprite2D> OnLoading;
        public Action<Sprite2D> OnLoaded;
        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnInvalidAvatar;

        public override void Init()
        {
            SetupListBinding();

            // With no Container or Xml there is no list binding, so no profile is taken, no fetch
            // starts and no ME handler is attached.
            if (ListBinding == null)
                return;

            var profileData = Script.Arg(0);
            if (profileData != null)
            {
                ProfileData.Value = profileData;
            }

            var onFinish = Script.Arg(1);

            FetchAvatars();

            // Only a profile of this same player is refreshed; assigning the profile object back
            // dispatches it to the layout again.
            Me.OnChange = (sprite, newValue, oldValue) => {
                var profile = ProfileData.Value as ProfileModel;
                if (newValue == null || profile == null)
                    return true;

                //Set our data in profile
                if (profile.PlayerId == newValue.ToInt("id"))
                {
                    profile.AvatarId = newValue.ToLong("avatar");
                    profile.Nick = newValue.ToString("name");
                    profile.Money = newValue.ToLong("money");
                    ProfileData.Value = profile;
                }
                return true;
            };
        }
        async void FetchAvatars()
        {
            OnLoading?.Invoke(this);

            _avatarList = await Api.Avatar();

            if (_avatarList != null)
            {
                if (FreeAvatars)
                {
                    // Walks backward so that removing an entry does not shift one not yet visited.
                    // With FreeAvatars only entries costing 0 chips at level 1 stay: chips 0 at
                    // level 1 is kept, while chips 100 or level 5 is dropped.
                    for(var i = _avatarList.Count - 1; i >= 0; i--)
                    {
                        if (_avatarList[i].Chip != 0 || _avatarList[i].MinLevel != 1)
                            _avatarList.Remove(_avatarList[i]);
                    }
                }

                ListBinding.Value = _avatarList;

                OnLoaded?.Invoke(this);

                Stage2D.I.Animation = "AvatarList:Loaded";

                SelectedAvatarId.OnChange = (sprite, newValue, oldValue) =>
                {
                    // The loop does not stop at a match, so with repeated ids the last entry sets
                    // the bindings.
                    for(int i = 0; i < _avatarList.Count; i ++)
                    {
                        var avatarModel = _avatarList[i];
                        if (avatarModel.AvatarId == SelectedAvatarId.Value.ToInt())
                        {
                            SelectedAvatarChip.Value = avatarModel.Chip;
                            SelectedAvatarCreated.Value = avatarModel.Created;
                            SelectedAvatarLevel.Value = avatarModel.MinLevel;
                        }
                    }

                    return true;
                };
            }
            else
            {
                Stage2D.I.Animation = "AvatarList:Error";
                OnError?.Invoke(this);
            }
        }

        public void ChangeAvatar(long avatarId, string animation = null)
        {
            if (GlobalModel.myAvatarId == avatarId)
                return;

            // Find returns null when the id is not in the loaded list, or no list has loaded; such
            // an id is refused.
            var avatarModel = _avatarList?.Find(a => a.AvatarId == avatarId);
            // && binds before ||, so an avatar is refused when it is missing, or when it costs
            // more than the player's money and Created is null. A 500-chip avatar with 300 money
            // passes only if Created is set.
            if (avatarModel == null || avatarModel.Chip > GlobalModel.myMoney && avatarModel.Created == null)
            {
                OnInvalidAvatar?.Invoke(this);
                return;
            }

            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic()
            {
                ["t"] = GameNetwork.TARGET_PLAYER
                ,["avatar"] = avatarId
            });

            if (animation != null)
                Stage2D.I.Animation = animation;
        }

        /// <summary>
        /// Sends the selected id without any of the checks ChangeAvatar makes.
        /// </summary>
        public void ChangeAvatarFromSelected()
        {
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic()
            {
                ["t"] = GameNetwork.TARGET_PLAYER
                ,["avatar"] = SelectedAvatarId.Value.ToInt()
            });
        }
    }
}
