/*
 * Loads a list of tutorial entries from a JSON file when constructed and offers lookups by name,
 * by several names and by type. ToJSON wraps a chosen subset in a script tag that, once the page
 * is ready, passes the data to the Angular TutorialService's open method. Seen state is kept per
 * user in a UserLog record through UserLogMongoHandler. CreateTutorial builds a subclass by name
 * and returns it only while at least one of its tutorials is reported as not yet viewed.
 */
using Core;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models.Mongo;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dallanix.Logic.Tutorial
{
    /// <summary>
    /// Base for tutorial sets loaded from a JSON file; subclasses are found by reflection as
    /// "Dallanix.Logic.Tutorial.&lt;name&gt;Tutorial", so a subclass must live in that namespace
    /// with that suffix.
    /// </summary>
    public abstract class TutorialGroup
    {
        string _fileName;
        string _tutorialConfig;

        protected List<TutorialModel> _tutorials;

        UserLogMongoHandler _userLogMongoHandler;
        /// <summary>
        /// Reads and parses the file synchronously, so a missing or unreadable file fails
        /// construction with the I/O error.
        /// </summary>
        public TutorialGroup(string filepath, UserLogMongoHandler userLogMongoHandler)
        {
            _fileName = filepath;


            _tutorialConfig = System.IO.File.ReadAllText(_fileName);

            _tutorials = Core.CustomJavaScriptSerializer.Deserialize<List<TutorialModel>>(_tutorialConfig);
            _userLogMongoHandler = userLogMongoHandler;
        }

        public virtual List<TutorialModel> GetTutorial()
        {
            return _tutorials;


        }

        /// <summary>
        /// Returns the first entry with that name, or null when none matches.
        /// </summary>
        public virtual TutorialModel GetTutorial(string name)
        {
            return _tutorials.Where(t => t.Name == name).FirstOrDefault();
        }

        public virtual TutorialModel GetTutorial(string name, TutorialType _type)
        {
            return _tutorials.Where(t => t.Name == name && t.Type == _type).FirstOrDefault();
        }

        /// <summary>
        /// Keeps every entry whose name appears in the array; a null array makes Contains throw.
        /// </summary>
        public virtual List<TutorialModel> GetTutorial(string[] name)
        {
            return _tutorials.Where(t => name.Contains(t.Name)).ToList();
        }

        public virtual List<TutorialModel> GetTutorial(string[] name, TutorialType _type)
        {
            return _tutorials.Where(t => name.Contains(t.Name) && t.Type == _type).ToList();
        }

        public virtual List<TutorialModel> GetTutorial(TutorialType _type)
        {
            return _tutorials.Where(t => t.Type == _type).ToList();
        }

        public string ToJSON(TutorialType _type)
        {
            var _tutorialsOfType = GetTutorial(_type);

            var json = Core.CustomJavaScriptSerializer.Serialize(_tutorialsOfType);

            return ToJSON(json);
        }

        /// <summary>
        /// The config text is placed into the script unchanged, so it must already be a valid
        /// JavaScript expression, such as the serialized list that the other overloads pass.
        /// </summary>
        public string ToJSON(string config)
        {
            var script = "<script> angular.element(document).ready(function(){ " +
                         "var tutorialData = " + config + "; " +
                         "var telem = angular.element('body'); " +
                         "var injector = telem.injector();var tService = injector.get('TutorialService');  tService.open(tutorialData); });</script>";

            return script;
        }

        public string ToJSON()
        {
            return ToJSON(Core.CustomJavaScriptSerializer.Serialize(_tutorials));
        }

        public bool CheckIsViewed(string name)
        {

            var _handler = _userLogMongoHandler;

            Dallanix.APIClient.Models.User _user = null;

            if (_user != null)
            {
                var _user_log = _handler.FindUser(_user.Id);

                if (_user_log != null)
                {
                    var _item = _user_log.Tutorials.Where(t => t.Name == name).FirstOrDefault();

                    if (_item != null)
                    {

                        // When a log entry exists, its Seen value is copied onto every loaded
                        // tutorial with that name, so later GetTutorial results carry it.
                        _tutorials.Where(tname => tname.Name == name).ToList().ForEach(_it =>
                        {
                            _it.Seen = _item.Seen;
                        });
                        return _item.Seen;
                    }

                }

            }

            return false;
        }

        public void SetIsViewed(string name, long userId, bool state)
        {
            var _t = (TutorialGroup)Assembly.GetAssembly(typeof(TutorialGroup)).CreateInstance("Dallanix.Logic.Tutorial." + name + "Tutorial");
            var _handler = _userLogMongoHandler;

            var _user_log = _handler.FindUser(userId);

            if (_user_log != null)
            {
                // With an existing log, the first item with the name is updated or a new one is
                // appended, and then the whole Tutorials list is written back in a single Set
                // update.
                UpdateDefinition<UserLog> update = null;

                var _item = _user_log.Tutorials.Where(t => t.Name == name).FirstOrDefault();
                if (_item != null)
                {

                    _item.Seen = state;
                    // SeenOn moves to now only when marking as seen; clearing the flag keeps the
                    // earlier time.
                    _item.SeenOn = state ? DateTime.Now : _item.SeenOn;

                }
                else
                {
                    var new_item = new TutorialItem()
                    {
                        Name = name,
                        Seen = state,
                        SeenOn = DateTime.Now
                    };


                    _user_log.Tutorials.Add(new_item);
                }

                update = Builders<UserLog>.Update.Set(m => m.Tutorials, _user_log.Tutorials);
                _handler.UpdateUser(_user_log.UserId, update);

            }
            else
            {
                // A user with no log gets a new record holding just this one item, saved through
                // SaveUser.
                _user_log = new UserLog();

                _user_log.UserId = userId;

                _user_log.Tutorials = new List<TutorialItem>();

                _user_log.Tutorials.Add(new TutorialItem()
                {
                    Name = name,
                    Seen = state,
                    SeenOn = DateTime.Now
                });

                _handler.SaveUser(_user_log);
            }

            return;
        }

        public static TutorialGroup CreateTutorial(string tutorialName)
        {

            // CreateInstance returns null when no type has that name, and the method then returns
            // null as well.
            var _instance = (TutorialGroup)Assembly.GetAssembly(typeof(TutorialGroup)).CreateInstance("Dallanix.Logic.Tutorial." + tutorialName + "Tutorial");
            if (_instance != null)
            {
                var _allViewed = true;
                // Names are made distinct so each name is checked once, and a single unseen name
                // is enough to return the instance; when all are seen the result is null.
                _instance.GetTutorial().Select(t => t.Name).Distinct().ToList().ForEach(tname =>
                {
                    if (!_instance.CheckIsViewed(tname))
                    {
                        _allViewed = false;
                    }
                });
                if (!_allViewed)
                {
                    return _instance;
                }
                return null;
            }
            return null;
        }
    }

    public class TutorialModel
    {
        public TutorialModel()
        {
            // New entries start as not seen until the log says otherwise.
            Seen = false;
        }
        public string Name { get; set; }
        public string VideoURL { get; set; }
        public string ImageURL { get; set; }
        public string LargeImageURL { get; set; }
        public string ClassName { get; set; }
        public string ParentElement { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string HTML { get; set; }
        public string JS { get; set; }
        public TutorialType Type { get; set; }

        public bool Seen { get; set; }
    }
}
