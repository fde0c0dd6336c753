using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.IO;



///<summary>
///This script handles all networking, it connects automatically to the server
///and handles all networking over in-game scenes. It also delegates a GameInstance, which handles all the entities the server keeps track of
///</summary>

public class Networking : MonoBehaviour
{
    ///<summary>
    ///Networking specific bytes
    ///</summary>
    public static byte s_reset = 1; // reset (both directions)
    public static byte s_playerMove = 2; //you moved (client-> serv)
    public static byte s_positionUpdate = 3; // (serv->client)
    public static byte s_playerEatFood = 4; //you ate something (client -> serv)
    public static byte s_playerFire = 5; // (both)
    public static byte s_selectSkin = 6; // (both)

    public delegate void _ConnectedStatus(bool connected);

    ///<summary>
    ///This event is triggered when the connection status to the game server changes
    ///</summary>
    public static event _ConnectedStatus ConnectedStatus;
    public gameListener listener; // handles listens to any changes in state based of the Networking
    public GameObject frameworkPlaceholder; // placeholder for non-existent prefabs

    public bool showPlaceholderPrefabs = false; //keeps track of wether or not to show placeholder objects in scene
    public static int myID = -1;  // the id of the client
    public static byte s_init; // static variable to keep track of initialization status

    private WebSocket w; // the game server itself

    public static Networking instance;

    public bool canSend()
    {
        if (w == null) return false;
        return w.isConnected;
    }
    public string url = "game-server.example"; // the url of the game server
    public int port = 5003; // the port Game server is running on

    
    private List<string> ips = new List<string>{};// a list of all ips trying to connect
    
    

    private bool oldConnected; // used to check  wether or not to trigger  ConnectedStatus event 
    
    
    private bool usingSecure;
    
    static void print(string s){ // just  a shorthand to  debug 
        Debug.Log(s);
    }


    private bool connected = false; // whether or not this client is connected to the gameserver
    
    
   

    public IEnumerator Start()
    {
        instance = this;
        // This is set before any GameInstance is created, so it applies from the first snapshot.
        GameInstance.placeholderEntities = showPlaceholderPrefabs;  // prevents objects syncd from being spawned if desired
        

        print("Getting servers");


      
        if (Application.absoluteURL.StartsWith("https://"))
        {
            usingSecure = true;
        }
      
        ips.Add((usingSecure ? "wss://" : "ws://") + "127.0.0.1:" + port);
        
        ips.Add((usingSecure ? "wss://" : "ws://") + url + ":" + port);
        
    
        // The remote address is started before the local one. Both attempts then run side by side,
        // and whichever connects first takes the socket.
        ips.Reverse();
        
        foreach (string ip in ips)
        {
            print("going into connect for " + ip);
            StartCoroutine(connect(ip));
        }

        yield return 0;
    }
    
    //STATIC UTILITY
    //shorthands for server calls
    public static void selectSkin(byte skin)
    {
        send(Networking.s_selectSkin, skin);
    }

    public static void eatFood(int id)
    {
        send(Networking.s_playerEatFood, id);
    }
    //end shorthands

    //below this is for the game
    public static void gameSendPosition(float x, float y, float angle, float barrelAngle)
    {
        Networking.send(Networking.s_playerMove,
            x,
            y,
            angle,
            barrelAngle);

    }

    public static void gameSendFire()
    {
        Networking.send(Networking.s_playerFire);
    }

    public static void gameSendTrySpawn(string name)
    {
        // Spawning reuses the reset id, with the player name as the payload.
        Networking.send(Networking.s_reset, name);
    }

    public static void gameSendEat(int id)
    {
        Networking.send(Networking.s_playerEatFood, id);
    }




    //The coroutine to connect to the game server
    private IEnumerator connect(string url)
    {


      

        if (connected)  yield break;
     


        WebSocket conn = new WebSocket(new Uri(url));

        print("Attempting connection to game server on " + url);
        
       
        if (w != null || connected ) // be sure to clean up
        {
            conn.Close();
            yield return new WaitForSeconds(0.02f);
        }

       
        conn = new WebSocket(new Uri(url)); //must move to another object to avoid coliding with w



        yield return StartCoroutine(conn.Connect());
        print("Connected to game server? " + conn.isConnected);

        yield return new WaitForSeconds(0.2f);

        bool valid = true;
        if (!conn.isConnected)
        {
            yield return new WaitForSeconds(0.02f);
            valid = false;
            print("Attempting reconnect...");

            // Retries have no limit. A failed attempt waits 0.2 s plus 0.02 s before the next one
            // starts.
            if (!connected)
            {
                StartCoroutine(connect(url));  // continue trying
            }

            yield break;
        }
        else
        {
            // Parallel attempts race here. Only the first to connect sets w, and the others close
            // their socket below.
            if (!connected)
            {
                print("Connected to " + url);
                w = conn;  // make sure to move the worker here. too late for other sockets

               connected = true; // kinda hacky

                // This clears the previous instance, so the first message after every
                // (re)connection builds a fresh GameInstance instead of being applied as a frame.
                gi = null;
                while (valid)
                {

                    if (!w.isConnected)
                    {
                        print("ws error!");
                        valid = false;

                        // This must be cleared before retrying, or the new attempt would stop at
                        // the connected check on entry.
                        connected = false;
                        oldConnected = false;

                        listener.OnDisconnected();
                        if (ConnectedStatus != null)
                        {
                            ConnectedStatus(false);
                        }

                        StartCoroutine(connect(url)); // we need to spin back up a new connection.
                        yield break; ;
                    }
    
                    // oldConnected starts false, so subscribers get ConnectedStatus(true) on the
                    // first pass after connecting.
                    if (w.isConnected != oldConnected)
                    {
                        if (ConnectedStatus != null)
                        {
                            ConnectedStatus(w.isConnected);
                        }
                    }

                    oldConnected = w.isConnected;
                    byte[] input = w.Recv();

                    // This waits only when nothing is queued. Non-null messages loop without
                    // yielding, so everything queued is drained in one frame.
                    if (input == null)
                    {
                        yield return new WaitForSeconds(0.03f);
                        continue;
                    }

                    using (var inputStream = new MemoryStream(input))
                    using (var reader = new BinaryReader(inputStream))
                    {

                        

                        // The first message of a connection goes to the GameInstance constructor,
                        // and every later one is read as a frame.
                        if (gi == null)
                        {



                                   
                            gi = new GameInstance(transform,reader,frameworkPlaceholder);
                            // listener must be assigned before the first message arrives, since
                            // its methods are bound here.
                            gi.OnEntityDespawn += listener.OnEntityDespawn;
                            gi.OnEntitySpawn += listener.OnEntitySpawn;
                            gi.OnEntityUpdate += listener.OnEntityUpdate;

                            
                    
                        }
                        else
                        {
                            
                            gi.nextFrame(reader);
                        }

                    }

                }
                 
                
                w.Close();

                StartCoroutine(connect(url));

                yield break;

            }
            else
            {
                print("Too late for " + url);
                conn.Close();
            }

            yield break;



        }


    }

    public static GameInstance gi;//per scene ofc
    /// <summary>
    /// Every caller passes the message id byte first. Sends are dropped with no error when there is
    /// no instance or socket, and isConnected is not checked here, so callers can use canSend
    /// first.
    /// </summary>
    public static void send(params object[] args){
        if (instance != null)
        {
            if (instance.w != null)
            {
                instance.w.Send(NetworkingUtility.bytesFromParams(args));
            }
        }
        
    }
}
