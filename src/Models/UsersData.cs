using System.Collections.Generic;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    /// <summary>
    /// Data for each user of a given list of users, keyed by user's ID.
    /// </summary>
    public class UsersData<T>
    {
        private List<User> users;
        private Dictionary<int, T> data;

        public UsersData(List<User> users)
        {
            this.users = users;
            this.data = new Dictionary<int, T>(users.Count);
        }

        public T this[User user]
        {
            get { T value; data.TryGetValue(user.ID, out value); return value; }
            set { data[user.ID] = value; }
        }

        public bool ContainsKey(User user)
        {
            return users.Exists(u => u.ID == user.ID);
        }

        /// <summary>The users in the order given.</summary>
        public List<User> GetUsers()
        {
            return users;
        }
    }

    /// <summary>
    /// Data for each ordered pair of users of a given list of users; an unset pair reads as default (null).
    /// </summary>
    public class UserXUserData<T>
    {
        private List<User> users;
        private Dictionary<int, Dictionary<int, T>> data;

        public UserXUserData(List<User> users)
        {
            this.users = users;
            this.data = new Dictionary<int, Dictionary<int, T>>(users.Count);
            foreach (User u in users)
            {
                data[u.ID] = new Dictionary<int, T>(users.Count);
            }
        }

        public T this[User user1, User user2]
        {
            get { T value; data[user1.ID].TryGetValue(user2.ID, out value); return value; }
            set { data[user1.ID][user2.ID] = value; }
        }

        public bool ContainsKey(User user)
        {
            return data.ContainsKey(user.ID);
        }

        /// <summary>The users in the order given.</summary>
        public List<User> GetUsers()
        {
            return users;
        }
    }

    /// <summary>
    /// Sorts a list into components of equivalent elements (comparer gives 0), ascending.
    /// </summary>
    public class EquivalentSetSorter<T>
    {
        public List<List<T>> SortToComponents(List<T> list, IComparer<T> comparer)
        {
            // stable insertion sort
            List<T> ordered = new List<T>(list.Count);
            foreach (T item in list)
            {
                int i = ordered.Count;
                while (i > 0 && comparer.Compare(ordered[i - 1], item) > 0)
                {
                    i--;
                }
                ordered.Insert(i, item);
            }

            List<List<T>> components = new List<List<T>>();
            foreach (T item in ordered)
            {
                if (components.Count > 0 && comparer.Compare(components[components.Count - 1][0], item) == 0)
                {
                    components[components.Count - 1].Add(item);
                }
                else
                {
                    components.Add(new List<T> { item });
                }
            }
            return components;
        }
    }
}
