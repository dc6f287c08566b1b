//Clase creada para detectar si ha habido un contacto entre el jugador en cuestión.
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Pickup logic runs only on the server, which then removes the object for every client.
/// </summary>
public class PickupByContactWithPlayer : NetworkBehaviour 
{
    private void OnCollisionEnter2D(Collision2D collision2D)
    {
        // Solo se ejecuta en el servidor.
        if (isServer)
        {
            if (collision2D.gameObject.CompareTag("Player"))
            {
                collision2D.gameObject.GetComponent<PlayerController>().PickUp(this.gameObject);
                // This collision path adds the item and destroys it with no respawn and no team
                // check, so spikes are picked up by any player here.
                NetworkServer.Destroy(this.gameObject);

            }
        }
    }

    /// <summary>
    /// Trigger contacts run the full rules: regular items respawn, spikes never do, and only Red
    /// players can take spikes.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collider2D)
    {
        // Comprueba si se está ejecutando en servidor.
        if (isServer)
        {
            // Si ha habido el contacto con el Tag "Player" entonces se destruye el objeto que se ha recogido y lo añade al inventario del jugador. En caso opuesto no hace nada.
            if (collider2D.gameObject.CompareTag("Player"))
            { 
                // Buscamos al GameController por medio del tag.
                GameObject gameControllerObject = GameObject.FindWithTag("GameController");
                // Comprobamos si existe en la escena.
                if(gameControllerObject != null)
                {
                    //En el caso de que no sea el Tag "Spike" hacemos que respawnee.
                    if (!this.gameObject.CompareTag("Spike"))
                    {
                        // Respawn is scheduled before the team check and before the item is
                        // destroyed, while this object still exists. A spike touched by a non-Red
                        // player schedules nothing, is not picked up and stays in the world.
                        gameControllerObject.GetComponent<GameController>().DelayedSpawnPickupServer(this.gameObject); 
                    
                    }
                    //Creamos un objeto de clase PlayerController de tipo referencia igualandolo al GetComponent<PlayerContorller> de los GameObjects que ha colisionado.
                    PlayerController playerController = collider2D.gameObject.GetComponent<PlayerController>();
                    //Lógica para que solo el equipo "Red" pueda recoger las trampas.
                    if (!this.gameObject.CompareTag("Spike") || playerController.teamColorServer.Equals("Red"))
                    {
                        //Añadimos el objeto colisionado a la lista del inventario del jugador.
                        playerController.PickUp(this.gameObject);
                        //Destruimos el gameObject que ya ha sido recogido.
                        NetworkServer.Destroy(this.gameObject);
                    }
                }
                else
                {
                    // Without a GameController nothing is picked up or destroyed.
                    Debug.Log("GameController not found!");
                }

            }

        }
    }
}
