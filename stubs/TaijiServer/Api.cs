// Replacement for the course server: the API actions (form POST to "/" with "action"). Every reply is
// computed from the loaded data and the in-memory state: {"status":1,"data":...} or {"status":0,"error":...}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace TaijiServer
{
    public partial class Server
    {
        /// <summary>A request the server refuses; its message becomes the reply's "error".</summary>
        private class ApiException : Exception
        {
            public ApiException(string message) : base(message)
            {
            }
        }

        /// <summary>Answers one API request. host is the host and port the request was sent to (for absolute URLs).</summary>
        private JsonObject Api(NameValueCollection form, string host)
        {
            string action = form["action"];
            JsonObject reply;
            try
            {
                lock (SyncRoot)
                {
                    switch (action)
                    {
                        case "get_course": reply = GetCourse(form); break;
                        case "add_course": reply = AddCourse(form); break;
                        case "video_practice": reply = VideoPractice(form); break;
                        case "watch_rank": reply = WatchRank(form); break;
                        case "watch_taiji": reply = Ok(new JsonObject { ["title"] = Data.About }); break;
                        case "watch_advice": reply = Ok(new JsonArray(Data.Advice.Select(a => (JsonNode)new JsonObject { ["id"] = a.Id, ["title"] = a.Title }).ToArray())); break;
                        case "watch_get_advice": reply = WatchGetAdvice(form); break;
                        case "watch_version": reply = WatchVersion(form, host); break;
                        case "userinfo": reply = Ok(Profile(NeedUser(form))); break;
                        default: reply = Error("未知的接口: " + action); break;
                    }
                }
            }
            catch (ApiException e)
            {
                reply = Error(e.Message);
            }
            Console.WriteLine("api " + action + Fields(form) + " -> " + Summary(reply));
            return reply;
        }

        private static JsonObject Ok(JsonNode data)
        {
            return new JsonObject { ["status"] = 1, ["data"] = data };
        }

        private static JsonObject Error(string message)
        {
            return new JsonObject { ["status"] = 0, ["error"] = message };
        }

        /// <summary>get_course: categories (no type), a category's courses (4), all courses (5), a user's courses (6).</summary>
        private JsonObject GetCourse(NameValueCollection form)
        {
            string type = form["type"];
            if (string.IsNullOrEmpty(type))
            {
                return Ok(new JsonArray(Data.Categories.Select(c => (JsonNode)new JsonObject
                {
                    ["id"] = c.Id,
                    ["title"] = c.Title,
                    ["count"] = Data.Courses.Count(x => x.CateId == c.Id),
                    ["watch_img"] = new JsonObject { ["path"] = c.WatchImg }
                }).ToArray()));
            }
            List<Course> courses;
            if (type == "4")
            {
                string cateId = form["cate_id"];
                if (!Data.Categories.Any(c => c.Id == cateId))
                {
                    throw new ApiException("分类不存在: " + cateId);
                }
                courses = Data.Courses.Where(c => c.CateId == cateId).ToList();
            }
            else if (type == "5")
            {
                courses = Data.Courses;
            }
            else if (type == "6")
            {
                User user = NeedUser(form);
                courses = user.AddedCourses.Select(id => Data.Courses.Find(c => c.Id == id)).Where(c => c != null).ToList();
            }
            else
            {
                throw new ApiException("未知的课程类型: " + type);
            }
            int p = Number(form, "p", 1);
            int count = Number(form, "count", 10);
            return Ok(new JsonArray(courses.Skip((p - 1) * count).Take(count).Select(c => (JsonNode)CourseJson(c)).ToArray()));
        }

        private JsonObject CourseJson(Course c)
        {
            JsonArray videos = new JsonArray(c.Videos.Select(v => (JsonNode)new JsonObject
            {
                ["id"] = v.Id,
                ["title"] = v.Title,
                ["small_file"] = v.SmallFile
            }).ToArray());
            return new JsonObject
            {
                ["id"] = c.Id,
                ["cate_id"] = c.CateId,
                ["title"] = c.Title,
                ["description"] = c.Description,
                ["parson"] = Parson(c),
                ["level"] = c.Level,
                ["video_total_time"] = c.Videos.Sum(v => v.Seconds).ToString(CultureInfo.InvariantCulture),
                ["suitable"] = c.Suitable,
                ["watch_img"] = new JsonObject { ["path"] = c.WatchImg },
                ["cover_img"] = new JsonObject { ["path"] = c.CoverImg },
                ["video"] = videos
            };
        }

        /// <summary>People practising a course: those counted in data.json plus the users who added it.</summary>
        private int Parson(Course c)
        {
            return c.Parson + Data.Users.Count(u => u.AddedCourses.Contains(c.Id));
        }

        /// <summary>add_course: puts the course on the user's list once.</summary>
        private JsonObject AddCourse(NameValueCollection form)
        {
            User user = NeedUser(form);
            Course course = NeedCourse(form["video_id"]);
            bool added = !user.AddedCourses.Contains(course.Id);
            if (added)
            {
                user.AddedCourses.Add(course.Id);
            }
            return Ok(new JsonObject
            {
                ["video_id"] = course.Id,
                ["cate_id"] = course.CateId,
                ["added"] = added,
                ["parson"] = Parson(course)
            });
        }

        /// <summary>video_practice: adds practice_time seconds to the user's week and month.</summary>
        private JsonObject VideoPractice(NameValueCollection form)
        {
            User user = NeedUser(form);
            Course course = NeedCourse(form["video_id"]);
            // The client writes the seconds in its own culture, so a decimal comma is taken too.
            double seconds = double.Parse(form["practice_time"].Replace(',', '.'), CultureInfo.InvariantCulture);
            user.WeekSeconds += seconds;
            user.MonthSeconds += seconds;
            return Ok(new JsonObject
            {
                ["video_id"] = course.Id,
                ["this_week"] = Seconds(user.WeekSeconds),
                ["this_month"] = Seconds(user.MonthSeconds)
            });
        }

        /// <summary>watch_rank: users by this week's (type 1) or this month's (type 2) seconds, most first.</summary>
        private JsonObject WatchRank(NameValueCollection form)
        {
            string type = form["type"];
            Func<User, double> key;
            if (type == "1")
            {
                key = u => u.WeekSeconds;
            }
            else if (type == "2")
            {
                key = u => u.MonthSeconds;
            }
            else
            {
                throw new ApiException("未知的排行类型: " + type);
            }
            int p = Number(form, "p", 1);
            int count = Number(form, "count", 10);
            IEnumerable<User> page = Data.Users.OrderByDescending(key).ThenBy(u => u.Uid, StringComparer.Ordinal).Skip((p - 1) * count).Take(count);
            return Ok(new JsonArray(page.Select(u => (JsonNode)new JsonObject
            {
                ["uid"] = u.Uid,
                ["this_week"] = Seconds(u.WeekSeconds),
                ["this_month"] = Seconds(u.MonthSeconds),
                ["user_data"] = new JsonObject { ["nickname"] = u.Nickname, ["head_img"] = u.HeadImg }
            }).ToArray()));
        }

        /// <summary>watch_get_advice: adv_id packs the ticked options' positions as digits (13 = 1 and 3).</summary>
        private JsonObject WatchGetAdvice(NameValueCollection form)
        {
            User user = NeedUser(form);
            string advId = form["adv_id"];
            Feedback item = new Feedback { Uid = user.Uid, AdvId = advId };
            foreach (char digit in advId)
            {
                int index = digit - '1';
                if (index >= 0 && index < Data.Advice.Count)
                {
                    item.Titles.Add(Data.Advice[index].Title);
                }
            }
            feedback.Add(item);
            Console.WriteLine("feedback from " + user.Uid + " (" + user.Nickname + "): adv_id=" + advId + " " + string.Join("；", item.Titles));
            return Ok(new JsonObject { ["uid"] = user.Uid, ["adv_id"] = advId });
        }

        /// <summary>watch_version: the current version and the package URL on the host the client used.</summary>
        private JsonObject WatchVersion(NameValueCollection form, string host)
        {
            return Ok(new JsonObject
            {
                ["version"] = Data.Version.Version,
                ["url"] = "http://" + host + "/" + Data.Version.File
            });
        }

        /// <summary>The profile the client saves: all values are strings.</summary>
        private static JsonObject Profile(User user)
        {
            return new JsonObject
            {
                ["uid"] = user.Uid,
                ["nickname"] = user.Nickname,
                ["sex"] = user.Sex,
                ["birthday"] = user.Birthday,
                ["pos_city"] = user.PosCity,
                ["head_img"] = user.HeadImg
            };
        }

        private User NeedUser(NameValueCollection form)
        {
            string uid = form["uid"];
            if (string.IsNullOrEmpty(uid))
            {
                throw new ApiException("缺少 uid");
            }
            User user = FindUser(uid);
            if (user == null)
            {
                throw new ApiException("用户不存在: " + uid);
            }
            return user;
        }

        private Course NeedCourse(string id)
        {
            Course course = Data.Courses.Find(c => c.Id == id);
            if (course == null)
            {
                throw new ApiException("课程不存在: " + id);
            }
            return course;
        }

        /// <summary>A whole number from the form, or the default when it is absent.</summary>
        private static int Number(NameValueCollection form, string name, int absent)
        {
            return string.IsNullOrEmpty(form[name]) ? absent : int.Parse(form[name], CultureInfo.InvariantCulture);
        }

        /// <summary>Seconds as the client reads them: a string of whole seconds.</summary>
        private static string Seconds(double seconds)
        {
            return ((long)Math.Round(seconds)).ToString(CultureInfo.InvariantCulture);
        }

        private static string Fields(NameValueCollection form)
        {
            StringBuilder text = new StringBuilder();
            foreach (string key in form.AllKeys)
            {
                if (key != "action")
                {
                    text.Append(' ').Append(key).Append('=').Append(form[key]);
                }
            }
            return text.ToString();
        }

        private static string Summary(JsonObject reply)
        {
            if ((int)reply["status"] == 0)
            {
                return "error: " + (string)reply["error"];
            }
            JsonArray list = reply["data"] as JsonArray;
            return list == null ? "ok" : list.Count + " item(s)";
        }
    }
}
